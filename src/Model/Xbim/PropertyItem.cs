namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// One row of a metadata tab: the property set (or group) it belongs to, its name and its value
    /// as text. Rows with the same content are equal and share a hash code.
    /// </summary>
    public class PropertyItem
    {
        public string PropertySetName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Parameterless constructor is needed for LiteDB deserialization.
        /// </summary>
        public PropertyItem()
        {
        }

        public PropertyItem(string propertySetName, string name, string value)
        {
            PropertySetName = propertySetName ?? string.Empty;
            Name = name ?? string.Empty;
            Value = value ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            return obj is PropertyItem other && (PropertySetName ?? string.Empty) == (other.PropertySetName ?? string.Empty)
                && (Name ?? string.Empty) == (other.Name ?? string.Empty) && (Value ?? string.Empty) == (other.Value ?? string.Empty);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (PropertySetName ?? string.Empty).GetHashCode();
                hash = hash * 31 + (Name ?? string.Empty).GetHashCode();
                return hash * 31 + (Value ?? string.Empty).GetHashCode();
            }
        }
    }
}
