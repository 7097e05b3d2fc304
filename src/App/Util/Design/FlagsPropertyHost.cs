/*
 * Builds and orders the Boolean per-member descriptors for one enum-typed host property. It also
 * decides when a new host value counts as a change. The constructor creates one
 * FlagPropertyDescriptor per enum value, all sharing attributes copied from the host and a
 * reference back to this object. SortFlagProperties uses flagTable to hide, relabel, annotate and
 * order those descriptors, so flagTable must be assigned before it runs. ApplyFlags in
 * FlagPropertyDescriptor sets lastValue and isApplyingValue, and IsChange reads and then clears
 * them.
 */
namespace App.Util.Design {
using System.ComponentModel;
internal class FlagsPropertyHost : IValueComparer {
  /// <summary>
  /// Host value replaced by the latest flag write. IsChange ignores a matching new value once.
  /// </summary>
  internal object lastValue;
  private System.ComponentModel.PropertyDescriptor hostProperty;
  private object instance;
  internal bool suppressUpdates = false;
  internal System.ComponentModel.PropertyDescriptorCollection flagProperties = null;
  /// <summary>
  /// Rows of four columns: enum value, DesignViewMode, a Boolean marking special members, and help
  /// text.
  /// </summary>
  internal object[,] flagTable = null;
  internal bool isApplyingValue = false;
  internal FlagsPropertyHost(object instance, System.ComponentModel.PropertyDescriptor hostProperty) {
    this.hostProperty = hostProperty;
    this.instance = instance;
    object defaultValue = null;
    System.Type enumType = hostProperty.PropertyType;
    System.Collections.ArrayList attributeList = new System.Collections.ArrayList();
    foreach (System.Attribute attribute in hostProperty.Attributes) {
      // Only these attribute kinds carry over to every flag descriptor.
      if (attribute is System.ComponentModel.BrowsableAttribute || attribute is System.ComponentModel.CategoryAttribute || attribute is System.CLSCompliantAttribute || attribute is System.ComponentModel.MergablePropertyAttribute) {
        attributeList.Add(attribute);
      }
      else if (attribute is System.ComponentModel.DefaultValueAttribute) {
        System.ComponentModel.DefaultValueAttribute defaultAttribute = (System.ComponentModel.DefaultValueAttribute)attribute;
        // A default is kept only when its value has exactly the enum type. Otherwise the flags get
        // no default and reset goes to the host.
        if (defaultAttribute.Value != null && defaultAttribute.Value.GetType() == enumType) {
          defaultValue = defaultAttribute.Value;
        }
      }
    }
    attributeList.Add(new System.ComponentModel.RefreshPropertiesAttribute(RefreshProperties.Repaint));
    System.Attribute[] attributes = new System.Attribute[attributeList.Count];
    attributeList.CopyTo(attributes, 0);
    System.String[] names = System.Enum.GetNames(enumType);
    System.Array values = System.Enum.GetValues(enumType);
    System.ComponentModel.PropertyDescriptor[] descriptors = new System.ComponentModel.PropertyDescriptor[values.Length];
    // GetNames and GetValues list entries in the same order, so names[index] labels values[index].
    for (int index = 0; index < values.Length; index++) {
      descriptors[index] = new FlagPropertyDescriptor(instance, hostProperty, names[index], values.GetValue(index), defaultValue, attributes, this);
    }
    flagProperties = new System.ComponentModel.PropertyDescriptorCollection(descriptors);
  }
  internal void SortFlagProperties() {
    int count = flagProperties.Count;
    System.Collections.ArrayList visible = new System.Collections.ArrayList(count);
    System.Boolean[] isSpecial = new System.Boolean[count];
    System.Int32[] order = new System.Int32[count];
    // Length counts all cells, so shifting right by two gives the row count of the four-column
    // table.
    System.Int32 rowCount = flagTable.Length >> 2;
    int i;
    bool include;
    FlagPropertyDescriptor descriptor;
    int row;
    DesignViewMode mode;
    for (i = 0; i < flagProperties.Count; i++) {
      include = true;
      count = visible.Count;
      // Members with no table row get 1000 plus their index, which places them after table rows in
      // enum order. A hidden member's slot at visible.Count is overwritten by the next member.
      order[count] = (1000 + i);
      isSpecial[count] = false;
      descriptor = (FlagPropertyDescriptor)flagProperties[i];
      for (row = 0; row < rowCount; row++) {
        if (descriptor.rawValue.Equals(flagTable[row, 0])) {
          mode = (DesignViewMode)flagTable[row, 1];
          // GetByAdmin and Forbiddable members are left out of the visible list.
          if (mode == DesignViewMode.GetByAdmin || mode == DesignViewMode.Forbiddable) {
            include = false;
            break;
          }
          // The row index becomes the sort key, so table order sets display order.
          order[count] = row;
          if ((System.Boolean)flagTable[row, 2]) {
            isSpecial[count] = true;
            descriptor.displayLabel = string.Format("({0})", descriptor.memberName);
          }
          descriptor.helpText = (string)flagTable[row, 3];
          break;
        }
      }
      if (include) {
        visible.Add(descriptor);
      }
    }
    count = visible.Count;
    PropertyDescriptor[] sorted = new PropertyDescriptor[count]; visible.CopyTo(sorted);
    System.String[] names = new System.String[count];
    for (int y = 0; y < count; y++) {
      names[y] = sorted[y].Name;
    }
    // The swaps compare only pairs a fixed gap apart, and the gap shrinks by one each pass down to
    // 1, and the adjacent pass repeats until nothing moves, so neighbours end in order.
    bool swapped = true;
    for (int gap = count >> 1; gap > 0; gap = (gap == 1 && swapped) ? 1 : gap - 1) {
      int left = 0;
      swapped = false;
      for (int right = gap; right < count; right++) {
        // Special members move ahead of others. Within the same group, the lower order moves
        // first. For example, a special member from row 3 ends up ahead of a plain one from row 0.
        if (!isSpecial[left] && isSpecial[right] || isSpecial[left] == isSpecial[right] && order[left] > order[right]) {
          swapped = true;
          System.Boolean tmpSpecial = isSpecial[left];
          int tmpOrder = order[left];
          System.String tmpName = names[left];
          isSpecial[left] = isSpecial[right];
          order[left] = order[right];
          names[left] = names[right];
          isSpecial[right] = tmpSpecial;
          order[right] = tmpOrder;
          names[right] = tmpName;
        }
        left++;
      }
    }
    // Sort(names) orders the collection by the names array, so the swaps only had to permute
    // names, not the descriptors.
    flagProperties = new System.ComponentModel.PropertyDescriptorCollection(sorted).Sort(names);
  }
  bool IValueComparer.IsChange(object oldValue, object newValue) {
    System.Boolean result = true;
    // Identical references are never a change. While a flag write is pending, a value equal to
    // lastValue is also ignored.
    if (newValue == oldValue || isApplyingValue && newValue.Equals(lastValue)) {
      result = false;
    }
    // Cleared on every call, so the suppression covers only the first comparison after a write.
    isApplyingValue = false;
    return result;
  }
  void IValueComparer.Reset() {
    // Removes the FlagsConverter.enumHash entry keyed from this instance and host property.
    FlagsConverter.enumHash.Remove(FlagsConverter.CalcHashKey(instance, hostProperty));
  }
}
}
