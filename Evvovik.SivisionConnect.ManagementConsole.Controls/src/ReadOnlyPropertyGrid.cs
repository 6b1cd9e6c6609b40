/*
 * A property grid that can switch every browsable, non-collection property of its selected object
 * between read-only and editable. The flag is reapplied whenever the selection changes and
 * whenever IsReadOnly flips, by rewriting the private isReadOnly field of each property's
 * ReadOnlyAttribute through reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Evvovik.SivisionConnect.ManagementConsole.Controls {
    public class ReadOnlyPropertyGrid : PropertyGrid {
        #region Properties

        /// <summary>
        /// Starts false, so selecting an object writes false into its attributes until the flag is
        /// set to true.
        /// </summary>
        private bool _IsReadOnly;
        public bool IsReadOnly {
            get {
                return _IsReadOnly;
            }
            set {
                // Reapplied only on a real change, so setting the same value again does no
                // reflection work; only SelectedObject is updated, not the other entries of
                // SelectedObjects.
                if (value != _IsReadOnly) {
                    _IsReadOnly = value;
                    SetBrowsablePropertiesAsReadOnly(SelectedObject, value);
                }
            }
        }

        #endregion

        #region Methods

        protected override void OnSelectedObjectsChanged(EventArgs e) {
            // Attributes are rewritten before the base handling so the grid builds its rows from
            // the updated read-only flags.
            SetBrowsablePropertiesAsReadOnly(SelectedObject, IsReadOnly);

            base.OnSelectedObjectsChanged(e);
        }

        private void SetBrowsablePropertiesAsReadOnly(object selectedObject, bool isReadOnly) {
            if (selectedObject == null) {
                return;
            }

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(selectedObject.GetType());
            foreach (PropertyDescriptor property in properties) {
                if (property.IsBrowsable) {
                    // The interface name match ignores case; properties whose type implements
                    // ICollection are skipped and keep their own read-only setting.
                    if (property.PropertyType.GetInterface("ICollection", true) != null) {
                        continue;
                    }

                    ReadOnlyAttribute readOnlyAttribute = property.Attributes[typeof(ReadOnlyAttribute)] as ReadOnlyAttribute;
                    if (readOnlyAttribute != null) {
                        // The attribute has no setter, so the flag is written to its non-public
                        // field; if that field is not found the property is left as it was.
                        FieldInfo isReadOnlyField = readOnlyAttribute.GetType().GetField("isReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (isReadOnlyField != null) {
                            isReadOnlyField.SetValue(readOnlyAttribute, isReadOnly);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
