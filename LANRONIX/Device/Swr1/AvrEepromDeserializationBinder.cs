/*
 * Maps serialized type names from older namespaces onto the current LANRONIX.Device.Swr1 types,
 * then accepts only an allowed set of types when an eeprom file is deserialized. BindToType
 * rewrites the name and resolves it, first without and then with the given assembly name, then
 * passes the result to IsPermitted. A type that cannot be resolved or is refused throws
 * SerializationException, which ends the deserialization.
 */
using System;
using System.Runtime.Serialization;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
    internal sealed class AvrEepromDeserializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Each branch matches the exact name or a nested type, marked by the "+" separator.
            // Because of the "+", the AvrEeprom4 branch does not catch AvrEeprom402 or
            // AvrEeprom408, which have their own branches. Replace moves the prefix:
            // LANRONIX.Device.AvrEeprom4+X becomes LANRONIX.Device.Swr1.AvrEeprom4+X.
            if (typeName == "EvravanInverterParameterization.Device.AvrEeprom" || typeName.StartsWith("EvravanInverterParameterization.Device.AvrEeprom+", StringComparison.Ordinal))
            {
                typeName = typeName.Replace("EvravanInverterParameterization.Device.AvrEeprom", "LANRONIX.Device.Swr1.AvrEeprom");
            }
            else if (typeName == "LANRONIX.Device.AvrEeprom3" || typeName.StartsWith("LANRONIX.Device.AvrEeprom3+", StringComparison.Ordinal))
            {
                typeName = typeName.Replace("LANRONIX.Device.AvrEeprom3", "LANRONIX.Device.Swr1.AvrEeprom3");
            }
            else if (typeName == "LANRONIX.Device.AvrEeprom4" || typeName.StartsWith("LANRONIX.Device.AvrEeprom4+", StringComparison.Ordinal))
            {
                typeName = typeName.Replace("LANRONIX.Device.AvrEeprom4", "LANRONIX.Device.Swr1.AvrEeprom4");
            }
            else if (typeName == "LANRONIX.Device.AvrEeprom402" || typeName.StartsWith("LANRONIX.Device.AvrEeprom402+", StringComparison.Ordinal))
            {
                typeName = typeName.Replace("LANRONIX.Device.AvrEeprom402", "LANRONIX.Device.Swr1.AvrEeprom402");
            }
            else if (typeName == "LANRONIX.Device.AvrEeprom408" || typeName.StartsWith("LANRONIX.Device.AvrEeprom408+", StringComparison.Ordinal))
            {
                typeName = typeName.Replace("LANRONIX.Device.AvrEeprom408", "LANRONIX.Device.Swr1.AvrEeprom408");
            }
            else if (typeName == "LANRONIX.Device.Avr" || typeName.StartsWith("LANRONIX.Device.Avr+", StringComparison.Ordinal))
            {
                typeName = typeName.Replace("LANRONIX.Device.Avr", "LANRONIX.Device.Swr1.Avr");
            }

            // Without an assembly name, Type.GetType searches only the calling assembly and the
            // core library, so the assembly-qualified form is tried next.
            var type = Type.GetType(typeName);
            if (type == null && !string.IsNullOrEmpty(assemblyName))
            {
                type = Type.GetType(typeName + ", " + assemblyName);
            }

            if (type == null || !IsPermitted(type))
            {
                throw new SerializationException("Type not permitted in eeprom file: " + typeName);
            }

            return type;
        }

        private static bool IsPermitted(Type type)
        {
            // An array is judged by its element type, recursively for nested arrays.
            if (type.IsArray)
                return IsPermitted(type.GetElementType());

            // A closed generic passes only if every type argument passes and its open definition
            // passes too: List<SerialNo> checks SerialNo, then List<>.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                foreach (var arg in type.GetGenericArguments())
                {
                    if (!IsPermitted(arg))
                        return false;
                }
                type = type.GetGenericTypeDefinition();
            }

            var assembly = type.Assembly;
            // Any type from this assembly or from the assemblies of EolData and SerialNo is
            // allowed.
            if (assembly == typeof(AvrEepromDeserializationBinder).Assembly
                || assembly == typeof(EolData).Assembly
                || assembly == typeof(SerialNo).Assembly)
                return true;

            // Otherwise only primitives, any enum, string, a few framework value types and the
            // open Nullable<> definition pass.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                || type == typeof(Nullable<>))
                return true;

            // Last, core-library types in System.Collections.Generic pass, such as the open List<>
            // or Dictionary<,> reached from the generic check.
            return assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic";
        }
    }
}
