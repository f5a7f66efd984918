// Stand-in for the product's launch-failure exception library (LaunchFailed), which can't be had
// here. DynamicExceptionCreator emits one exception type per name, so crash reports group by it.
using System.Reflection;
using System.Reflection.Emit;

namespace LaunchFailed
{
    public class PreICADownloadException : Exception
    {
        public PreICADownloadException(string message) : base(message)
        {
        }
    }

    public class PostICADownloadException : Exception
    {
        public PostICADownloadException(string message) : base(message)
        {
        }
    }

    public static class DynamicExceptionCreator
    {
        private static readonly ModuleBuilder module = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("LaunchFailed.DynamicExceptions"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("LaunchFailed.DynamicExceptions");
        private static readonly Dictionary<string, Type> created = new Dictionary<string, Type>();
        private static readonly object createLock = new object();

        /// <summary>
        /// Returns the exception type named typeName, with a (string message) constructor, deriving
        /// from the Pre or Post download exception whose name it starts with; null when it can't.
        /// </summary>
        public static Type CreateExceptionType(string typeName)
        {
            try
            {
                Type baseType = typeName.StartsWith(nameof(PreICADownloadException), StringComparison.Ordinal) ? typeof(PreICADownloadException)
                              : typeName.StartsWith(nameof(PostICADownloadException), StringComparison.Ordinal) ? typeof(PostICADownloadException)
                              : null;
                if (baseType == null)
                {
                    return null;
                }

                lock (createLock)
                {
                    if (created.TryGetValue(typeName, out Type existing))
                    {
                        return existing;
                    }

                    TypeBuilder typeBuilder = module.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Class, baseType);
                    ConstructorBuilder ctor = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) });
                    ILGenerator il = ctor.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Call, baseType.GetConstructor(new[] { typeof(string) }));
                    il.Emit(OpCodes.Ret);
                    Type type = typeBuilder.CreateType();
                    created[typeName] = type;
                    return type;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
