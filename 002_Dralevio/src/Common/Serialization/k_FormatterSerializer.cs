/*
 * Binary serializer that hands its work to an IFormatter, a BinaryFormatter by default, whose
 * binder resolves types without matching the assembly version stored in the stream. Creating the
 * first serializer installs one shared binder and an AssemblyResolve handler that loads assemblies
 * by simple name. The generic factory makes a new serializer with a new formatter on each Create
 * call.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;

namespace Dralevio.Common.Serialization
{
    public class k_FormatterBinarySerializer : k_BinarySerializerBase
    {
        /// <summary>
        /// Static and created lazily, so all instances share one binder. The resolve handler is
        /// attached at the moment the binder is created.
        /// </summary>
        static k_IgnoreVersionBinder mk_IgnoreVersionBinder;

        IFormatter mk_Formatter;

        protected k_IgnoreVersionBinder IgnoreVersionBinder
        {
            get
            {
                if (mk_IgnoreVersionBinder == null)
                {
                    mk_IgnoreVersionBinder = new k_IgnoreVersionBinder();

                    AppDomain.CurrentDomain.AssemblyResolve += k_IgnoreVersionBinder.CurrentDomain_AssemblyResolve;
                }

                return mk_IgnoreVersionBinder;
            }
        }

        public k_FormatterBinarySerializer(IFormatter ak_Formatter)
        {
            mk_Formatter = ak_Formatter;
            // Assigned to every formatter, including one passed in, replacing any binder it
            // already had.
            mk_Formatter.Binder = IgnoreVersionBinder;
        }

        public k_FormatterBinarySerializer() : this(new BinaryFormatter())
        {
        }

        protected override void Serialize(Stream ak_Stream, object ak_Graph)
        {
            mk_Formatter.Serialize(ak_Stream, ak_Graph);
        }

        protected override object Deserialize(Stream ak_Stream)
        {
            return mk_Formatter.Deserialize(ak_Stream);
        }

        protected class k_IgnoreVersionBinder : SerializationBinder
        {
            internal static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs ak_Args)
            {
                string ls_AssemblyName = ak_Args.Name;
                AssemblyName lk_AssemblyName = new AssemblyName(ak_Args.Name);

                // A resources name without a culture has a null CultureInfo.
                if (lk_AssemblyName.Name.EndsWith(".resources") &&
                    (lk_AssemblyName.CultureInfo == null || !lk_AssemblyName.CultureInfo.Name.EndsWith("neutral")))
                {
                    return null;
                }

                int index = ls_AssemblyName.IndexOf(',');

                if (index == -1)
                {
                    return null;
                }

                ls_AssemblyName = ls_AssemblyName.Substring(0, index);

                return Assembly.Load(ls_AssemblyName);
            }

            /// <summary>
            /// For assemblies not starting with "System", it first tries the type in the assembly
            /// named without version details. For "Dralevio" types it then searches the loaded
            /// Dralevio assemblies. In every other case it uses the full stored name with
            /// throwOnError set, so a type that cannot be found throws.
            /// </summary>
            public override Type BindToType(string as_AssemblyName, string as_TypeName)
            {
                if (!as_AssemblyName.StartsWith("System", StringComparison.Ordinal))
                {
                    int index = as_AssemblyName.IndexOf(',');

                    if (index != -1)
                    {
                        string ls_AssemblyName = as_AssemblyName.Substring(0, index);
                        Type type = Type.GetType(as_TypeName + ", " + ls_AssemblyName, false);

                        if (type != null)
                        {
                            return type;
                        }

                        if (as_TypeName.StartsWith("Dralevio"))
                        {
                            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.FullName.StartsWith("Dralevio")))
                            {
                                type = assembly.GetType(as_TypeName);
                                if (type != null)
                                {
                                    return type;
                                }
                            }
                        }
                    }
                }

                return Type.GetType(as_TypeName + ", " + as_AssemblyName, true);
            }
        }
    }

    /// <summary>
    /// Instance is one shared factory per formatter type, while each Create builds a new formatter
    /// and a new serializer.
    /// </summary>
    public class k_FormatterSerializerFactory<TFormatter> : ISerializerFactory where TFormatter :
        IFormatter, new()
    {
        public static readonly k_FormatterSerializerFactory<TFormatter> Instance =
            new k_FormatterSerializerFactory<TFormatter>();

        public IBinarySerializer Create()
        {
            return new k_FormatterBinarySerializer(new TFormatter());
        }
    }
}
