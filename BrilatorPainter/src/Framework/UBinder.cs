/*
 * Redirects deserialization of three type names from the SmoothDraw.Storage namespace to
 * same-named types in Brilator.Painter.Storage inside the running assembly.
 */
namespace Brilator.Painter.Framework
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    public class UBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            // The incoming assembly name is discarded, so every lookup goes against the executing
            // assembly's full name.
            assemblyName = Assembly.GetExecutingAssembly().FullName;
            // A null type name returns null.
            if (typeName == null)
            {
                return type;
            }
            if (!(typeName == "SmoothDraw.Storage.SdDocument"))
            {
                if (typeName == "SmoothDraw.Storage.SdLayer")
                {
                    type = Type.GetType(string.Format("{0},{1}", "Brilator.Painter.Storage.SdLayer", assemblyName));
                    return type;
                }
                if (typeName == "SmoothDraw.Storage.SdBitmapLayer")
                {
                    type = Type.GetType(string.Format("{0},{1}", "Brilator.Painter.Storage.SdBitmapLayer", assemblyName));
                    return type;
                }
                // Any unlisted type name returns null, which leaves the formatter to resolve the
                // type by default.
                return type;
            }
            type = Type.GetType(string.Format("{0},{1}", "Brilator.Painter.Storage.SdDocument", assemblyName));
            return type;
        }
    }
}
