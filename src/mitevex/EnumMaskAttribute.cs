/*
 * Marker attribute with no members, applied to serialized fields as a Unity PropertyAttribute.
 */
using UnityEngine;

namespace mitevex {
public class EnumMaskAttribute : PropertyAttribute {
}
}
