/*
 * Reads an embedded manifest resource of the running assembly, either as bytes loaded into a new
 * in-memory assembly or as a raw stream.
 */
using System.Reflection;
using System.IO;

namespace DeployLanguagePack.ResourceDll
{
    class ResourceAssembly
    {
        // DynamicallyLoaded Library
        public static Assembly LoadDll(string ResourceName)
        {
            byte[] ba = null;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
            {
                // The buffer is sized from the resource stream's full length, so the whole
                // resource is read before Assembly.Load.
                ba = new byte[stream.Length];
                stream.Read(ba, 0, (int)(stream.Length));
                
                return Assembly.Load(ba);
            }
        }

        /// <summary>
        /// Returns the open resource stream; the caller owns it and must dispose it.
        /// </summary>
        public static Stream LoadToStream(string ResourceName)
        {            
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);            
        }
    }
}
