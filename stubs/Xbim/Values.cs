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
        public static implicit operator IfcAreaMeasure(double v) => new IfcAreaMeasure(v); public static implicit operator double(IfcAreaMeasure v) => v.value;
    }

    public struct IfcLengthMeasure : IIfcValue
    {
        private double value; public IfcLengthMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcLengthMeasure(double v) => new IfcLengthMeasure(v); public static implicit operator double(IfcLengthMeasure v) => v.value;
    }

    public struct IfcPositiveLengthMeasure : IIfcValue
    {
        private double value; public IfcPositiveLengthMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcPositiveLengthMeasure(double v) => new IfcPositiveLengthMeasure(v); public static implicit operator double(IfcPositiveLengthMeasure v) => v.value;
    }

    public struct IfcNonNegativeLengthMeasure : IIfcValue
    {
        private double value; public IfcNonNegativeLengthMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcNonNegativeLengthMeasure(double v) => new IfcNonNegativeLengthMeasure(v); public static implicit operator double(IfcNonNegativeLengthMeasure v) => v.value;
    }

    public struct IfcVolumeMeasure : IIfcValue
    {
        private double value; public IfcVolumeMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcVolumeMeasure(double v) => new IfcVolumeMeasure(v); public static implicit operator double(IfcVolumeMeasure v) => v.value;
    }

    public struct IfcCountMeasure : IIfcValue
    {
        private double value; public IfcCountMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcCountMeasure(double v) => new IfcCountMeasure(v); public static implicit operator double(IfcCountMeasure v) => v.value;
    }

    public struct IfcMassMeasure : IIfcValue
    {
        private double value; public IfcMassMeasure(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcMassMeasure(double v) => new IfcMassMeasure(v); public static implicit operator double(IfcMassMeasure v) => v.value;
    }

    public struct IfcReal : IIfcValue
    {
        private double value; public IfcReal(double v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(double);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.D(v); public override string ToString() => V.S(value);
        public static implicit operator IfcReal(double v) => new IfcReal(v); public static implicit operator double(IfcReal v) => v.value;
    }

    public struct IfcInteger : IIfcValue
    {
        private long value; public IfcInteger(long v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(long);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = V.L(v); public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
        public static implicit operator IfcInteger(long v) => new IfcInteger(v); public static implicit operator long(IfcInteger v) => v.value;
    }

    public struct IfcBoolean : IIfcValue
    {
        private bool value; public IfcBoolean(bool v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(bool);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = (bool)v.Value; public override string ToString() => value ? "true" : "false";
        public static implicit operator IfcBoolean(bool v) => new IfcBoolean(v); public static implicit operator bool(IfcBoolean v) => v.value;
    }

    public struct IfcLogical : IIfcValue
    {
        private bool? value; public IfcLogical(bool? v) { value = v; } public object Value => value; public Type UnderlyingSystemType => typeof(bool?);
        public void Parse(int propIndex, IPropertyValue v, int[] nested) => value = (bool?)v.Value; public override string ToString() => value?.ToString().ToLowerInvariant() ?? "unknown";
        public static implicit operator IfcLogical(bool? v) => new IfcLogical(v); public static implicit operator bool?(IfcLogical v) => v.value;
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
        public static implicit operator IfcText(string v) => new IfcText(v); public static implicit operator string(IfcText v) => v.Value;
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
        public static implicit operator string(IfcGloballyUniqueId v) => v.Value;
    }
}
