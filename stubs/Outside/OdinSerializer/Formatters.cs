// Stand-in for OdinSerializer's custom formatter API (the OdinSerializer package is not on this
// machine): RegisterFormatterAttribute, IFormatter and MinimalBaseFormatter<T>, as src's
// Vector2IntFormatter and Vector3IntFormatter use them. A value of a type that has a formatter
// registered in any loaded assembly is written and read through that formatter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace OdinSerializer
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class RegisterFormatterAttribute : Attribute
    {
        public Type FormatterType { get; private set; }

        public RegisterFormatterAttribute(Type formatterType)
        {
            FormatterType = formatterType;
        }
    }

    public interface IFormatter
    {
        Type SerializedType { get; }

        void Serialize(object value, IDataWriter writer);

        object Deserialize(IDataReader reader);
    }

    /// <summary>
    /// Base of a formatter that reads and writes the members of T itself. Read starts from a new T
    /// (default for a struct).
    /// </summary>
    public abstract class MinimalBaseFormatter<T> : IFormatter
    {
        public Type SerializedType => typeof(T);

        protected abstract void Read(ref T value, IDataReader reader);

        protected abstract void Write(ref T value, IDataWriter writer);

        public void Serialize(object value, IDataWriter writer)
        {
            T typed = (T)value;
            Write(ref typed, writer);
        }

        public object Deserialize(IDataReader reader)
        {
            T value = typeof(T).IsValueType ? default(T) : (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            Read(ref value, reader);
            return value;
        }
    }

    /// <summary>
    /// Finds the formatters registered with [assembly: RegisterFormatter] in the loaded assemblies,
    /// and again in each assembly loaded later. Version goes up whenever a formatter is found, so
    /// that types worked out before it came are worked out again.
    /// </summary>
    internal static class FormatterLocator
    {
        private static readonly object scanLock = new object();
        private static readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
        private static readonly ConcurrentDictionary<Type, IFormatter> formatters = new ConcurrentDictionary<Type, IFormatter>();
        private static volatile bool assemblyLoaded = true;
        private static int version;

        static FormatterLocator()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) => assemblyLoaded = true;
        }

        public static int Version
        {
            get
            {
                if (assemblyLoaded)
                {
                    ScanNewAssemblies();
                }
                return version;
            }
        }

        public static IFormatter Get(Type type)
        {
            formatters.TryGetValue(type, out IFormatter formatter);
            return formatter;
        }

        private static void ScanNewAssemblies()
        {
            lock (scanLock)
            {
                assemblyLoaded = false;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!scannedAssemblies.Add(assembly))
                    {
                        continue;
                    }
                    foreach (RegisterFormatterAttribute attribute in assembly.GetCustomAttributes<RegisterFormatterAttribute>())
                    {
                        IFormatter formatter = (IFormatter)Activator.CreateInstance(attribute.FormatterType, true);
                        formatters[formatter.SerializedType] = formatter;
                        version++;
                    }
                }
            }
        }
    }
}
