/*
 * Presents one member of an enum-typed host property as a Boolean property, so each flag can be
 * shown and edited on its own. Reads and writes go through the host property. GetValue tests this
 * member's bits in the current host value. SetValue and ResetValue compute a new integer and pass
 * it to ApplyFlags, which writes the enum and records the replaced value on the owning
 * FlagsPropertyHost. When a default exists, reset and serialization follow DiffersFromDefault.
 */
namespace App.Util.Design {
using System.ComponentModel;
using System.Globalization;
internal class FlagPropertyDescriptor : System.ComponentModel.PropertyDescriptor {
  private object component;
  private System.ComponentModel.PropertyDescriptor hostProperty;
  internal string memberName;
  internal string displayLabel;
  internal string helpText;
  internal object rawValue;
  /// <summary>
  /// The member's numeric value. Zero marks the "no flags" member, which every method below handles
  /// separately.
  /// </summary>
  private long flagValue;
  private bool hasDefault;
  private long defaultFlags;
  private FlagsPropertyHost owner;
  internal FlagPropertyDescriptor(object host, System.ComponentModel.PropertyDescriptor pd, string name, object value, object defaultValue, System.Attribute[] attributes, FlagsPropertyHost fepc)
   : base(name, attributes) {
    component = host;
    hostProperty = pd;
    memberName = name;
    rawValue = value;
    flagValue = System.Convert.ToInt64(value,
    System.Globalization.CultureInfo.InvariantCulture);
    owner = fepc;
    if (defaultValue != null) {
      defaultFlags = System.Convert.ToInt64(defaultValue,
      System.Globalization.CultureInfo.InvariantCulture);
      hasDefault = true;
    }
  }
  private long ToFlags(object value) {
    if (value != null && !(value is System.DBNull)) {
      return System.Convert.ToInt64(value,
      System.Globalization.CultureInfo.InvariantCulture);
    }
    return 0;
  }
  public override System.Type ComponentType {
    get {
      return hostProperty.ComponentType;
    }
  }
  public override string Description {
    get {
      return helpText;
    }
  }
  public override bool DesignTimeOnly {
    get {
      return hostProperty.DesignTimeOnly;
    }
  }
  public override string DisplayName {
    get {
      if (displayLabel == null) {
        return memberName;
      }
      return displayLabel;
    }
  }
  public override string Name {
    get {
      return memberName;
    }
  }
  public override bool IsReadOnly {
    get {
      // Uses the read-only state that the component's own converter reports for the host property
      // among its browsable properties. Falls back to the host descriptor when the converter
      // offers no properties or no match.
      System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(component.GetType());
      if (converter != null && converter.GetPropertiesSupported(null)) {
        PropertyDescriptorCollection properties; PropertyDescriptor property;
        properties = converter.GetProperties(null, component, new System.Attribute[] { System.ComponentModel.BrowsableAttribute.Yes });
        property = properties.Find(hostProperty.Name, false);
        if (property != null) {
          return property.IsReadOnly;
        }
      }
      return hostProperty.IsReadOnly;
    }
  }
  public override System.Type PropertyType {
    get {
      return typeof(System.Boolean);
    }
  }
  private bool DiffersFromDefault() {
    long current = ToFlags(hostProperty.GetValue(component));
    // For the zero member, this is true when exactly one of the current value and the default is
    // zero.
    if (flagValue == 0) {
      return current != 0 && defaultFlags == 0 ||
      current == 0 && defaultFlags != 0;
    }
    // For a nonzero member, this is true when its bits are all clear in one value and all set in
    // the other. For example, member 1 with current 1 and default 0 gives true.
    return (current & flagValue) == 0 && (defaultFlags & flagValue) == flagValue ||
    (current & flagValue) == flagValue && (defaultFlags & flagValue) == 0;
  }
  public override bool CanResetValue(object component) {
    bool canReset = hostProperty.CanResetValue(this.component);
    if (canReset && hasDefault) {
      return DiffersFromDefault();
    }
    return canReset;
  }
  public override object GetValue(object component) {
    long current = ToFlags(hostProperty.GetValue(this.component));
    if (flagValue != 0) {
      // Example: with A=1, B=2 and host value 3, B's descriptor returns (3 & 2) == 2, which is
      // true.
      return (current & flagValue) == flagValue;
    }
    return current == 0;
  }
  private void ApplyFlags(long flags, object previousValue) {
    owner.isApplyingValue = false;
    // The value is rebuilt from its decimal string, because Enum.Parse accepts numeric text for
    // combined flags.
    hostProperty.SetValue(component, System.Enum.Parse(hostProperty.PropertyType, flags.ToString()));
    owner.lastValue = previousValue;
    // isApplyingValue is raised only after the write, with lastValue already holding the replaced
    // value.
    owner.isApplyingValue = true;
  }
  public override void ResetValue(object component) {
    if (hasDefault) {
      object previous = hostProperty.GetValue(this.component);
      if (flagValue == 0) {
        ApplyFlags(defaultFlags, previous);
        return ;
      }
      // The bits are toggled. When CanResetValue allowed the reset, the member was fully set or
      // fully clear, opposite to the default, so toggling matches the default again.
      long flags = ToFlags(previous);
      if ((flags & flagValue) == 0) {
        flags |= flagValue;
      }
      else {
        flags &= ~flagValue;
      }
      ApplyFlags(flags, previous);
      return ;
    }
    hostProperty.ResetValue(this.component);
  }
  public override void SetValue(object component, object value) {
    object previous = hostProperty.GetValue(this.component);
    long oldFlags = ToFlags(previous);
    long newFlags = oldFlags;
    if (flagValue != 0) {
      if (((System.Boolean)value)) {
        newFlags |= flagValue;
      }
      else {
        newFlags &= ~flagValue;
      }
    }
    else if (((System.Boolean)value)) {
      // Setting the zero member true clears every flag. Setting it false changes nothing.
      newFlags = 0;
    }
    // The host is written only when the bits actually change, so owner state stays untouched
    // otherwise.
    if (newFlags != oldFlags) {
      ApplyFlags(newFlags, previous);
    }
  }
  public override bool ShouldSerializeValue(object component) {
    bool shouldSerialize = hostProperty.ShouldSerializeValue(this.component);
    if (shouldSerialize && hasDefault) {
      return DiffersFromDefault();
    }
    return shouldSerialize;
  }
}
}
