// Stands in for the xBIM library's value types (Xbim.Ifc4.MeasureResource, Xbim.Ifc4.UtilityResource);
// written from the callers in this project. Numbers print with the invariant culture.
using System;
using System.Globalization;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Ifc4.MeasureResource
{
    internal static class V
    {
        internal static double D(IPropertyValue v) => Convert.ToDouble(v.Value, CultureInfo.InvariantCulture);
        internal static long L(IPropertyValue v) => Convert.ToInt64(v.Value, CultureInfo.InvariantCulture);
        internal static string S(double d) => d.ToString(CultureInfo.InvariantCulture);
    }

    public struct IfcAreaMeasure : IIfcValue
    {
        private double value; public IfcAreaMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcAreaMeasure(double v) => new IfcAreaMeasure(v);
    }

    public struct IfcLengthMeasure : IIfcValue
    {
        private double value; public IfcLengthMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcLengthMeasure(double v) => new IfcLengthMeasure(v);
    }

    public struct IfcPositiveLengthMeasure : IIfcValue
    {
        private double value; public IfcPositiveLengthMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcPositiveLengthMeasure(double v) => new IfcPositiveLengthMeasure(v);
    }

    public struct IfcNonNegativeLengthMeasure : IIfcValue
    {
        private double value; public IfcNonNegativeLengthMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcNonNegativeLengthMeasure(double v) => new IfcNonNegativeLengthMeasure(v);
    }

    public struct IfcVolumeMeasure : IIfcValue
    {
        private double value; public IfcVolumeMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcVolumeMeasure(double v) => new IfcVolumeMeasure(v);
    }

    public struct IfcCountMeasure : IIfcValue
    {
        private double value; public IfcCountMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcCountMeasure(double v) => new IfcCountMeasure(v);
    }

    public struct IfcMassMeasure : IIfcValue
    {
        private double value; public IfcMassMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcMassMeasure(double v) => new IfcMassMeasure(v);
    }

    public struct IfcReal : IIfcValue
    {
        private double value; public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
    }

    public struct IfcInteger : IIfcValue
    {
        private long value; public object Value => value; public Type UnderlyingSystemType => typeof(long);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.L(v); public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public struct IfcBoolean : IIfcValue
    {
        private bool value; public object Value => value; public Type UnderlyingSystemType => typeof(bool);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = (bool)v.Value; public override string ToString() => value ? "true" : "false";
    }

    public struct IfcLogical : IIfcValue
    {
        private bool? value; public object Value => value; public Type UnderlyingSystemType => typeof(bool?);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = (bool?)v.Value; public override string ToString() => value?.ToString().ToLowerInvariant() ?? "unknown";
    }

    public struct IfcLabel : IIfcValue
    {
        public IfcLabel(string v) { Value = v; } public string Value { get; private set; } object IIfcValue.Value => Value; public Type UnderlyingSystemType => typeof(string);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => Value = v.Value as string; public override string ToString() => Value ?? string.Empty;
        public static implicit operator IfcLabel(string v) => new IfcLabel(v); public static implicit operator string(IfcLabel v) => v.Value;
    }

    public struct IfcIdentifier : IIfcValue
    {
        public IfcIdentifier(string v) { Value = v; } public string Value { get; private set; } object IIfcValue.Value => Value; public Type UnderlyingSystemType => typeof(string);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => Value = v.Value as string; public override string ToString() => Value ?? string.Empty;
        public static implicit operator IfcIdentifier(string v) => new IfcIdentifier(v); public static implicit operator string(IfcIdentifier v) => v.Value;
    }

    public struct IfcText : IIfcValue
    {
        public IfcText(string v) { Value = v; } public string Value { get; private set; } object IIfcValue.Value => Value; public Type UnderlyingSystemType => typeof(string);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => Value = v.Value as string; public override string ToString() => Value ?? string.Empty;
        public static implicit operator IfcText(string v) => new IfcText(v);
    }
}

namespace Xbim.Ifc4.UtilityResource
{
    public struct IfcGloballyUniqueId : IEquatable<IfcGloballyUniqueId>
    {
        public IfcGloballyUniqueId(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value ?? string.Empty;
        public bool Equals(IfcGloballyUniqueId other) => string.Equals(Value, other.Value, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is IfcGloballyUniqueId g && Equals(g);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public static bool operator ==(IfcGloballyUniqueId a, IfcGloballyUniqueId b) => a.Equals(b);
        public static bool operator !=(IfcGloballyUniqueId a, IfcGloballyUniqueId b) => !a.Equals(b);
        public static implicit operator IfcGloballyUniqueId(string v) => new IfcGloballyUniqueId(v);
    }
}
