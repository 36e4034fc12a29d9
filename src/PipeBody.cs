/*
 * Places and sizes a pipe's collider from its two connection points, and builds and refreshes the
 * tooltip shown for that pipe. setup reads both points from the world, centres the object between
 * them and stretches the box collider along the line joining them. The static tooltip pair needs
 * no instance: one builds named elements, and the other finds and fills them by those names.
 */
using UnityEngine;
using UnityEngine.UIElements;

// The straight stretch of pipe between two connected points: its collider and its tooltip (the mesh is PipeSplineBehaviour's).
public class PipeBody : MonoBehaviour
{
    [System.NonSerialized]
    public ConnectionPair connection;

    public BoxCollider bodyCollider;

    public unsafe void setup(ConnectionPair connection, bool newlyPlaced)
    {
        this.connection = connection;
        World world = PiperMain.p.game.world;
        ConnectionPoint* a = world.get(connection.a);
        Vector3 from = a->getPosition(world);
        Vector3 to = world.get(connection.b)->getPosition(world);
        float diameter = Constants.pipeTypeRadii[a->pipeType] * 2;

        transform.position = (from + to) * 0.5f;
        // LookRotation needs a non-zero direction, so a zero-length pipe keeps its previous
        // rotation.
        if (to != from)
        {
            transform.rotation = Quaternion.LookRotation(to - from);
        }
        // After the rotation the object's z axis runs from a to b, so z holds the length, and x
        // and y hold the diameter of a's pipe type.
        bodyCollider.size = new Vector3(diameter, diameter, Vector3.Distance(from, to));
        // Lets a hit on the collider be traced back to this pipe.
        bodyCollider.GetComponent<PipeBodySelectionRedirect>().redirectTo = this;
    }

    public static TooltipElement staticCreateTooltip(ConnectionPair connection)
    {
        TooltipElement tooltip = new TooltipElement();
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");
        var heading = new Label { name = "heading" };
        heading.AddToClassList("hudtext-large");
        headingRow.Add(heading);
        headingRow.Add(new StatusElement { name = "satisfied", status = "Inactive" });
        tooltip.Add(headingRow);

        var length = new Label { name = "length" };
        length.AddToClassList("hudtext");
        tooltip.Add(length);
        return tooltip;
    }

    public static unsafe void staticUpdateTooltip(ConnectionPair connection, TooltipElement tooltip)
    {
        World world = PiperMain.p.game.world;
        ConnectionPoint* a = world.get(connection.a);
        ConnectionPoint* b = world.get(connection.b);
        bool flowing = a->consuming || b->consuming;

        tooltip.Q<Label>("heading").text = $"{a->currentItemType} Pipe";
        var status = tooltip.Q<StatusElement>("satisfied");
        status.status = flowing ? "Flowing" : "Inactive";
        status.SetCorrectness(flowing);
        // Distance shown to one decimal, e.g. 3.14159 becomes "Length: 3.1 m".
        tooltip.Q<Label>("length").text = $"Length: {Vector3.Distance(a->getPosition(world), b->getPosition(world)):0.0} m";
    }
}
