// The host framework's part for the driver plug-in: create it through VFInstanceCreator, connect
// it, and call its public members as named on the command line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;

namespace DsoHost
{
    /// <summary>
    /// Runs an instrument driver from the command line. Main creates the driver, connects it unless
    /// told offline, and reads the remaining arguments as member names, each followed by the
    /// arguments it takes. Call resolves each name on the current target and moves the shared index
    /// next past what it consumed. The target is passed by reference: it starts as the driver and
    /// becomes either a constructed helper or a reference-type result from the driver's assembly.
    /// TryConvert and Build turn text into values, and Show prints the results.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DsoHost <address>|offline [<member> [<argument>...]]...");
                Console.Error.WriteLine("  e.g. DsoHost TCPIP0::127.0.0.1::5025::SOCKET GetChannel 1 SetScale 0.1 GetScale");
                Console.Error.WriteLine("  arguments: numbers, enum names, true/false, null, a|b for arrays and lists, Field=value,Field=value");
                Console.Error.WriteLine("  for structs and classes, TypeName:Field=value for a derived class");
                return 2;
            }

            VFCulture.SetCultureInvariantOnCurrentThread();
            // Only entries at Warning severity or above are echoed to standard error; the rest are
            // dropped here.
            VFLogger.Instance.NewLogEntryInsert += (sender, e) =>
            {
                if (e.LogEntry.Severity >= VFLogSeverityE.Warning)
                    Console.Error.WriteLine(e.LogEntry);
            };

            VFAgDso dso = (VFAgDso)new VFInstanceCreator().CreateInstance();
            // "offline" leaves the driver unconnected, as a host does for a simulated run.
            if (args[0] != "offline")
                dso.Connect(args[0], TimeSpan.FromSeconds(10));
            Console.WriteLine(dso.Connected ? "Connected: " + dso.Model + " " + dso.Revision : "Offline");

            // With the usage example, if GetChannel 1 returns a class from the driver assembly,
            // SetScale 0.1 and GetScale then act on that object rather than on the driver.
            object target = dso;
            for (int next = 1; next < args.Length;)
            {
                string name = args[next++];
                object result = Call(dso, ref target, name, args, ref next);
                if (result != null && result.GetType().Assembly == typeof(VFAgDso).Assembly && !result.GetType().IsValueType)
                    target = result;
            }
            dso.Disconnect();
            return 0;
        }

        /// <summary>
        /// Calls the member of the target, or constructs the driver type of that name with the
        /// driver, taking as many arguments as the first overload that converts them needs.
        /// </summary>
        private static object Call(VFAgDso dso, ref object target, string name, string[] args, ref int next)
        {
            // A name that is a type in the driver's namespace is constructed with the driver as
            // its only argument and becomes the target. It consumes no arguments, and the null
            // return keeps Main from replacing the target again.
            Type helper = typeof(VFAgDso).Assembly.GetType("TelbeRen.ValiFrame.Instruments." + name);
            if (helper != null)
            {
                target = Activator.CreateInstance(helper, dso);
                Console.WriteLine(name + " created");
                return null;
            }

            // Properties come next and take no arguments; a property holding a delegate is invoked
            // with none and printed as done instead of its value.
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property != null)
            {
                object value = property.GetValue(target);
                if (value is Delegate action)
                    action.DynamicInvoke();
                Console.WriteLine(name + " -> " + (value is Delegate ? "done" : Show(value)));
                return value;
            }

            // More parameters come first, then fewer string parameters, because a string takes any
            // text: given Set(double) and Set(string), "0.1" reaches Set(double), and only
            // non-numeric text falls through to Set(string).
            foreach (MethodInfo method in target.GetType().GetMethods().Where(m => m.Name == name).OrderByDescending(m => m.GetParameters().Length).ThenBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string))))
            {
                ParameterInfo[] parameters = method.GetParameters();
                int inputs = parameters.Count(p => !p.IsOut);
                int required = parameters.Count(p => !p.IsOut && !p.IsOptional);
                // Counts run from the most arguments left down to the required ones: with three
                // inputs, one required and two arguments left, it tries 2 and then 1. Being
                // greedy, it takes a following member name as an argument whenever that name
                // converts, for example to a string.
                for (int count = Math.Min(inputs, args.Length - next); count >= required; count--)
                {
                    // Null means an argument did not convert, so a smaller count is tried, and
                    // after that the next overload.
                    object[] values = Convert(parameters, args, next, count);
                    if (values == null)
                        continue;
                    next += count;
                    // Exceptions thrown by the member arrive wrapped in TargetInvocationException
                    // and are not caught, so they end the run.
                    object result = method.Invoke(target, values);
                    Console.WriteLine(name + "(" + string.Join(", ", args.Skip(next - count).Take(count)) + ") -> " + (method.ReturnType == typeof(void) ? "done" : Show(result)));
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (parameters[i].IsOut)
                            Console.WriteLine("  " + parameters[i].Name + " = " + Show(values[i]));
                    }
                    return result;
                }
            }
            throw new ArgumentException("No member " + name + " of " + target.GetType().Name + " takes the arguments given.");
        }

        /// <summary>
        /// Slots follow the parameter order. Out slots stay null, the first count other parameters
        /// take args from first on, and the rest get their defaults, which they have because count
        /// is at least required and C# puts optional parameters last. For (int a, double b = 1, out
        /// int c) and the argument 5 this gives {5, 1.0, null}.
        /// </summary>
        private static object[] Convert(ParameterInfo[] parameters, string[] args, int first, int count)
        {
            object[] values = new object[parameters.Length];
            int used = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                    continue;
                if (used == count)
                {
                    values[i] = parameters[i].DefaultValue;
                    continue;
                }
                if (!TryConvert(args[first + used++], parameters[i].ParameterType, out values[i]))
                    return null;
            }
            return values;
        }

        /// <summary>
        /// Numbers in the invariant culture, enums by name, bools, null, arrays as a|b, and structs
        /// or classes as Field=value,Field=value (constructor parameters given by name).
        /// </summary>
        private static bool TryConvert(string text, Type type, out object value)
        {
            // Failures of the caught kinds give false, so the caller tries another count or
            // overload. Other exceptions, such as TargetInvocationException from a constructor run
            // by Build, pass through.
            value = null;
            try
            {
                // Each piece between | is converted with the element type, so "1|2|3" for int[]
                // gives {1, 2, 3}. One failing piece fails the whole array, and arrays cannot
                // nest.
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), text.Split('|').Length);
                    string[] items = text.Split('|');
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (!TryConvert(items[i], type.GetElementType(), out object item))
                            return false;
                        array.SetValue(item, i);
                    }
                    value = array;
                    return true;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    return TryConvert(text, type.GetGenericArguments()[0].MakeArrayType(), out object items) && (value = Activator.CreateInstance(type, items)) != null;
                // String is tested first, so it takes any text, "null" included. Enums accept only
                // an exact member name, whereas Enum.Parse would also take numbers and comma
                // lists. TimeSpan reads seconds, so "0.5" is half a second. Primitives parse in
                // the invariant culture. "null" fits only reference types, so it does not fit
                // Nullable<T>.
                if (type == typeof(string))
                    value = text;
                else if (type.IsEnum)
                    value = Enum.GetNames(type).Contains(text) ? Enum.Parse(type, text) : throw new FormatException();
                else if (type == typeof(bool))
                    value = bool.Parse(text);
                else if (type == typeof(TimeSpan))
                    value = TimeSpan.FromSeconds(double.Parse(text, CultureInfo.InvariantCulture));
                else if (type.IsPrimitive)
                    value = System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                else if (text == "null")
                    return !type.IsValueType;
                else
                    value = Build(text, type);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is ArgumentException)
            {
                return false;
            }
        }

        private static object Build(string text, Type type)
        {
            // "TypeName:Field=value,..." builds a derived type, e.g. for an abstract parameter.
            int colon = text.IndexOf(':');
            // A type prefix counts only when its colon comes before the first =. For a parameter
            // of type N.Base, "Derived:X=1" builds N.Derived, while "X=a:b" keeps Base.
            if (colon > 0 && colon < text.IndexOf('='))
            {
                type = type.Assembly.GetType(type.Namespace + "." + text.Substring(0, colon)) ?? throw new ArgumentException(text);
                text = text.Substring(colon + 1);
            }
            // Keys ignore case, and a key given twice makes ToDictionary throw ArgumentException,
            // which TryConvert turns into false.
            var fields = text.Split(',').Select(f => f.Split('=', 2)).ToDictionary(f => f[0], f => f[1], StringComparer.OrdinalIgnoreCase);
            // The public constructor with the most parameters whose names are all keys is used. A
            // struct with no such constructor falls back to its default value.
            ConstructorInfo constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => fields.ContainsKey(p.Name)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            object value = constructor == null
                ? Activator.CreateInstance(type)
                : constructor.Invoke(constructor.GetParameters().Select(p => ConvertOrThrow(fields[p.Name], p.ParameterType)).ToArray());
            // Keys the constructor did not take are set as public fields or properties, with names
            // ignoring case. An unknown name or a bad value throws, making the whole conversion
            // false. A struct is set inside its box, so the returned object carries the values.
            foreach (var field in fields.Where(f => constructor == null || constructor.GetParameters().All(p => !p.Name.Equals(f.Key, StringComparison.OrdinalIgnoreCase))))
            {
                MemberInfo member = type.GetMember(field.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).FirstOrDefault() ?? throw new ArgumentException(field.Key);
                if (member is FieldInfo f)
                    f.SetValue(value, ConvertOrThrow(field.Value, f.FieldType));
                else
                    ((PropertyInfo)member).SetValue(value, ConvertOrThrow(field.Value, ((PropertyInfo)member).PropertyType));
            }
            return value;
        }

        private static object ConvertOrThrow(string text, Type type)
        {
            return TryConvert(text, type, out object value) ? value : throw new FormatException(text + " is no " + type.Name);
        }

        /// <summary>
        /// Strings are quoted with newlines escaped, and they are tested before IEnumerable because
        /// they are also collections. Collections print as [a, b], and types from System use
        /// invariant text. Anything else lists its public fields and then its properties, as {X=1,
        /// Unit="V"}.
        /// </summary>
        private static string Show(object value)
        {
            if (value == null)
                return "null";
            if (value is string text)
                return "\"" + text.Replace("\n", "\\n") + "\"";
            if (value is IEnumerable items)
                return "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is DateTime || value is Version || type.Namespace == "System")
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return "{" + string.Join(", ",
                type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + Show(f.GetValue(value)))
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name + "=" + Show(p.GetValue(value))))) + "}";
        }
    }
}
