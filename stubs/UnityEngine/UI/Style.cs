// Stand-in for Unity's UIElements inline style values (Unity is not available here): values are stored and read back, nothing is laid out.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Overflow { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column }
    public enum LengthUnit { Pixel, Percent }
    public enum StyleKeyword { Undefined, Null }

    public struct Length
    {
        public float value;
        public LengthUnit unit;

        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
        }

    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        public T value;
        public StyleKeyword keyword;

        public StyleEnum(T v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
        public override int GetHashCode() => value.GetHashCode();
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword keyword;

        public StyleLength(Length v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public static implicit operator StyleLength(float v) => new StyleLength(new Length(v));
    }

    public struct StyleFloat
    {
        public float value;
        public StyleKeyword keyword;

        public StyleFloat(float v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public struct StyleColor
    {
        public Color value;
        public StyleKeyword keyword;

        public StyleColor(Color v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }
    }

    public struct Background
    {
        public Sprite sprite;
    }

    public struct StyleBackground
    {
        public Background value;
        public StyleKeyword keyword;

        public StyleBackground(Sprite v)
        {
            value = new Background { sprite = v };
            keyword = StyleKeyword.Undefined;
        }
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleLength left { get; set; }
        StyleLength width { get; set; }
        StyleLength marginLeft { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor color { get; set; }
        StyleBackground backgroundImage { get; set; }
    }

    // Without a layout engine, the resolved width is the inline width in pixels (0 when none is set).
    public interface IResolvedStyle
    {
        float width { get; }
    }

    // Unset values read back with keyword Null, as in Unity.
    class InlineStyle : IStyle, IResolvedStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = new StyleEnum<DisplayStyle> { keyword = StyleKeyword.Null };
        public StyleEnum<Visibility> visibility { get; set; } = new StyleEnum<Visibility> { keyword = StyleKeyword.Null };
        public StyleEnum<Overflow> overflow { get; set; } = new StyleEnum<Overflow> { keyword = StyleKeyword.Null };
        public StyleEnum<Position> position { get; set; } = new StyleEnum<Position> { keyword = StyleKeyword.Null };
        public StyleEnum<FlexDirection> flexDirection { get; set; } = new StyleEnum<FlexDirection> { keyword = StyleKeyword.Null };
        public StyleLength left { get; set; } = new StyleLength { keyword = StyleKeyword.Null };
        public StyleLength width { get; set; } = new StyleLength { keyword = StyleKeyword.Null };
        public StyleLength marginLeft { get; set; } = new StyleLength { keyword = StyleKeyword.Null };
        public StyleFloat opacity { get; set; } = new StyleFloat { keyword = StyleKeyword.Null };
        public StyleColor color { get; set; } = new StyleColor { keyword = StyleKeyword.Null };
        public StyleBackground backgroundImage { get; set; } = new StyleBackground { keyword = StyleKeyword.Null };
        /// <summary>
        /// A width in percent also resolves to 0 here, while Unity gives the laid-out width in
        /// pixels.
        /// </summary>
        float IResolvedStyle.width => width.keyword == StyleKeyword.Undefined && width.value.unit == LengthUnit.Pixel ? width.value.value : 0;
    }
}
