/*
 * Writes and reads game saves as gzip-compressed BinaryFormatter data holding two objects in a
 * fixed order: a header, then the save body. Save writes to a ".tmp" sibling first and then swaps
 * it into place. The loaders read the two objects back in the same order and reattach the header
 * to the body. LoadHeader reads only the first object. Every formatter call is preceded by
 * SetEnvironmentVariables and uses VersionDeserializationBinder, which resolves type names against
 * the running game assembly and rejects any type outside a fixed set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using ZENVORIA;
using ZENVORIA.Logging;


using Ionic.Zip;
using Ionic.Zlib;

namespace GolemArcana
{
    public static class SaveRoutine
    {
        /// <summary>
        /// Both values are copied from SaveManager once, when this class is initialized, so later
        /// reassignments there are not seen here.
        /// </summary>
        private static string SAVE_PATH = SaveManager.SAVE_PATH;
        private static string SAVE_EXT = SaveManager.SAVE_EXT;

        private static ILog log = Logger.GetLogger("Save.SaveRoutine");

        public static bool Save(string path, GolemSaveHeader header, GolemSaveFile save)
        {
            try
            {
                SetEnvironmentVariables();

                // Writing to a temporary file means an exception during serialization leaves any
                // existing save at the path untouched.
                string tempPath = path + ".tmp";
                using (FileStream fileStream = new FileStream(tempPath, FileMode.Create))
                {
                    using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Binder = new VersionDeserializationBinder();

                        // The header must be written first: LoadGame and LoadHeader deserialize it
                        // as the first object in the stream.
                        binaryFormatter.Serialize(gzipStream, header);

                        // volatile field, nuliffy before saving
                        save.header = null;
                        // The body is serialized with a null header so the header is stored only
                        // once. The caller's object keeps this null until it is loaded again.
                        binaryFormatter.Serialize(gzipStream, save);

                        // Closing the gzip stream writes its trailer before the file is closed and
                        // renamed.
                        gzipStream.Close();
                        binaryFormatter = null;
                    }
                    fileStream.Close();
                }
                // File.Replace needs an existing destination and File.Move fails on one, so the
                // branch picks whichever call fits.
                if (File.Exists(path))
                    File.Replace(tempPath, path, null);
                else
                    File.Move(tempPath, path);
                // Save Completed
                return true;
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);

                // Walks the inner-exception chain, numbering each level from 1, so wrapped
                // serialization errors are logged in full.
                Exception inner = e.InnerException;
                int innerDepth = 0;
                while (inner != null)
                {
                    log.Error("Logging Inner Exception " + (++innerDepth).ToString());
                    log.Error(inner.Message);
                    log.Error(inner.StackTrace);

                    inner = inner.InnerException;
                }

                return false;
            }
        }

        public static GolemSaveFile LoadGame(string name)
        {
            // Creates the save folder on demand, so a missing folder reports "not found" rather
            // than throwing.
            if (!Directory.Exists(SAVE_PATH))
            {
                Directory.CreateDirectory(SAVE_PATH);
            }

            String path = Path.Combine(SAVE_PATH, name + SAVE_EXT);

            if (!File.Exists(path))
            {
                log.Info(name + " not found");
                return null;
            }

            GolemSaveFile save = null;

            try
            {
                SetEnvironmentVariables();

                GolemSaveHeader header = null;
                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Binder = new VersionDeserializationBinder();

                        header = (GolemSaveHeader)binaryFormatter.Deserialize(gzipStream);
                        save = (GolemSaveFile)binaryFormatter.Deserialize(gzipStream);

                        // Restores the header link that Save cleared before serializing the body.
                        save.header = header;

                        gzipStream.Close();
                        binaryFormatter = null;
                    }
                    fileStream.Close();
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);

                Exception inner = e.InnerException;
                int innerDepth = 0;
                while(inner != null)
                {
                    log.Error("Logging Inner Exception " + (++innerDepth).ToString());
                    log.Error(inner.Message);
                    log.Error(inner.StackTrace);

                    inner = inner.InnerException;
                }

                // Any read or cast failure returns null, the same result as a missing file.
                save = null;
            }

            return save;
        }

        /// <summary>
        /// Decodes a save held in memory using the same two-object layout as the file. Unlike the
        /// file overload it has no catch, so format or cast errors reach the caller.
        /// </summary>
        public static GolemSaveFile LoadGame(byte[] data)
        {
            SetEnvironmentVariables();

            GolemSaveHeader header = null;
            GolemSaveFile save = null;
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new VersionDeserializationBinder();

                    header = (GolemSaveHeader)binaryFormatter.Deserialize(gzipStream);
                    save = (GolemSaveFile)binaryFormatter.Deserialize(gzipStream);

                    save.header = header;

                    gzipStream.Close();
                    stream.Close();
                    binaryFormatter = null;
                }
            }
            return save;
        }

        #region HeaderOnly

        /// <summary>
        /// Reads just the header of a named save. On success, error holds the localized "OK";
        /// otherwise it holds a localized reason and the method returns null.
        /// </summary>
        public static GolemSaveHeader LoadHeader(string name, out string error)
        {
            error = Localize.Strings.T("OK");

            if (!Directory.Exists(SAVE_PATH))
            {
                Directory.CreateDirectory(SAVE_PATH);
            }

            String path = Path.Combine(SAVE_PATH, name + SAVE_EXT);

            if (!File.Exists(path))
            {
                error = Localize.Strings.T("File not found");
                return null;
            }

            GolemSaveHeader header = null;

            try
            {
                SetEnvironmentVariables();

                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    using (GZipStream gzipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Binder = new VersionDeserializationBinder();

                        // Only the first object is deserialized, so the body's types are never
                        // bound here.
                        header = (GolemSaveHeader)binaryFormatter.Deserialize(gzipStream);

                        // Decompresses and discards the rest of the stream, so a read error
                        // anywhere in the compressed data lands in the catch below and the header
                        // is dropped.
                        byte[] buffer = new byte[4096];
                        while (gzipStream.Read(buffer, 0, buffer.Length) > 0)
                        {
                        }

                        gzipStream.Close();
                        binaryFormatter = null;

                    }
                    fileStream.Close();
                }
            }
            catch (Exception e)
            {
                error = Localize.Strings.T("File could not be loaded.");
                log.Error(e.Message);
                log.Error(e.StackTrace);
                header = null;
            }

            return header;
        }

        #endregion


        /// <summary>
        /// Must run before any formatter use. The environment variable is read by Mono's
        /// serializer, and the AppContext switch is what newer .NET runtimes check before allowing
        /// BinaryFormatter at all.
        /// </summary>
        public static void SetEnvironmentVariables()
        {
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
            AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
        }
    }
}


/// <summary>
/// Used by every save and load here to map stored type names onto types in the running program and
/// to refuse anything IsSavedType does not accept.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{
    /// <summary>
    /// The library types that a save holds besides the game's own types, enums and primitives.
    /// </summary>
    private static readonly Type[] SAVED_LIBRARY_TYPES = { typeof(string), typeof(Guid), typeof(DateTime), typeof(Nullable<>),
        typeof(List<>), typeof(Stack<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(Hashtable), typeof(ArrayList) };

    public VersionDeserializationBinder() { }
    public override Type BindToType(string assemblyName, string typeName)
    {
        // An empty assembly or type name skips resolution and goes straight to the exception.
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            Type typeToDeserialize = null;
            string savedAssemblyName = assemblyName;
            // Resolving against the executing assembly first lets a save written by an older build
            // of the game assembly find the same type names in the current one.
            assemblyName = Assembly.GetExecutingAssembly().FullName;

            // The following line of code returns the type; a library type is found in the
            // assembly the save names.
            typeToDeserialize = System.Type.GetType(String.Format("{0}, {1}",
                typeName, assemblyName)) ?? System.Type.GetType(String.Format("{0}, {1}", typeName, savedAssemblyName));

            // A type that did not resolve, or resolved outside the permitted set, falls through to
            // the throw.
            if (IsSavedType(typeToDeserialize))
            {
                return typeToDeserialize;
            }
        }

        // A null type would let the formatter load whatever the stream names.
        throw new SerializationException("A save holds no " + typeName + ", " + assemblyName);
    }

    /// <summary>
    /// Whether a save may hold the type: the game's own types, enums, primitives, the library
    /// types above and their equality comparers, and arrays and generics of these alone.
    /// </summary>
    public static bool IsSavedType(Type type)
    {
        if (type == null)
        {
            return false;
        }
        // Arrays are judged by their element type, so int[][] passes by recursing down to int.
        if (type.IsArray)
        {
            return IsSavedType(type.GetElementType());
        }
        // Each generic argument must pass on its own before the open definition is tested. For
        // example, Dictionary<string, List<int>> passes because string is listed, int is
        // primitive, and List<> and Dictionary<,> are listed.
        if (type.IsGenericType)
        {
            foreach (Type argument in type.GetGenericArguments())
            {
                if (!IsSavedType(argument))
                {
                    return false;
                }
            }
            type = type.GetGenericTypeDefinition();
        }
        Type baseType = type.BaseType;
        // The last clause admits core-library types whose base is a generic EqualityComparer<T>.
        // For a generic type this base is taken from its open definition, reassigned above.
        return type.Assembly == typeof(VersionDeserializationBinder).Assembly || type.IsEnum || type.IsPrimitive
            || Array.IndexOf(SAVED_LIBRARY_TYPES, type) >= 0
            || (type.Assembly == typeof(object).Assembly && baseType != null && baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>));
    }
}
