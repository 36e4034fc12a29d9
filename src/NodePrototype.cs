/*
 * Holds the connection point prototypes of one node type, starting empty.
 */
using System.Collections.Generic;

public class NodePrototype
{
    public List<ConnectionPointPrototype> connections = new();
}
