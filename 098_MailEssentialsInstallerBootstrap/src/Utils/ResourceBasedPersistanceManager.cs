/*
 * Loads objects of a requested type by XML-deserialising a file embedded as a WPF resource in the
 * given assembly; Save only throws NotSupportedException. Load builds the resource name from the
 * type's full name, takes that type's XmlSerializer from a cache, and opens the stream through a
 * component URI under the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    /// <summary>
    ///  Manages XML serialisation/deserialisation of the class <see cref="T"/> 
    ///  located in the resource folder.
    /// </summary>
    internal class ResourceBasedPersistanceManager : IPersistanceManager
    {
        private readonly Assembly _assembly;
        /// <summary>
        /// Holds one serializer per requested type, created on the first Load of that type and
        /// reused on every later call.
        /// </summary>
        private readonly Dictionary<Type, XmlSerializer> _serializerCache;

        public ResourceBasedPersistanceManager(Assembly assembly)
        {
            this._assembly = assembly;
            this._serializerCache = new Dictionary<Type, XmlSerializer>();
        }

        public void Save<T>(T instance)
        {
            throw new NotSupportedException();
        }

        public T Load<T>()
        {
            var path = this.GetFilename<T>();
            var serializerType = typeof(T);
            var serializer = (XmlSerializer)null;

            #region Get or create serialised
            if (!this._serializerCache.TryGetValue(serializerType, out serializer))
            {
                serializer = this._serializerCache[serializerType] = new XmlSerializer(serializerType);
            }
            #endregion

            using (var stream = this.RetrieveStream(this._assembly, Path.Combine("data", path)))
            {
                return (T)serializer.Deserialize(stream);
            }
        }

        private string GetFilename<T>()
        {
            var type = typeof(T);
            // E.g. for a type named Foo.Bar.Settings this returns Foo.Bar.Settings.xml, which Load
            // then combines with the data folder.
            return type.FullName + ".xml";
        }

        private Stream RetrieveStream(Assembly assembly, string path)
        {
            // The format puts the assembly's short name first, giving a relative URI of the form
            // /{assembly name};component/{path}.
            var uriPath = String.Format("/{1};component/{0}", path, assembly.GetName().Name);
            var resource = Application.GetResourceStream(new Uri(uriPath, UriKind.Relative));
            // A null result becomes an IOException, so Load never deserializes from a null stream.
            if (resource == null)
            {
                throw new IOException("Cannot find specified path");
            }
            return resource.Stream;
        }
    }
}
