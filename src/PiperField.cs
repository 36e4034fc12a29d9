using System;

namespace Galrara.PiperCircuit.SourceGenerator
{
    // Marks a field for the PiperCircuit source generator; it changes nothing at runtime.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PiperField : Attribute
    {
    }
}
