using System;
using System.Collections.Generic;
using System.Linq;

// one visual pipe run: the points from one end to the other, both points of each pipe sphere on the way
public class PipeLine : IEquatable<PipeLine>
{
    public List<ConnectionPointHandle> points = new();
    public PipeType pipeType;

    public bool Equals(PipeLine other) => other != null && pipeType == other.pipeType && points.SequenceEqual(other.points);
    public override bool Equals(object obj) => Equals(obj as PipeLine);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(pipeType);
        foreach (var point in points)
        {
            hash.Add(point);
        }
        return hash.ToHashCode();
    }
}
