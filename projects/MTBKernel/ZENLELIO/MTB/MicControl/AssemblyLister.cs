using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MarshalByRefObject lets an instance live in another AppDomain and be called through a proxy,
    /// so reflection-only loads can stay in that domain.
    /// </summary>
    public class AssemblyLister : MarshalByRefObject
    {
        /// <summary>
        /// Gets the direct references from the given assembly.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <returns></returns>
        public string[] GetReferences(string assemblyPath)
        {
            try
            {
                // Reflection-only loading reads metadata without running assembly code; only
                // direct references are listed, not transitive ones.
                return Assembly.ReflectionOnlyLoadFrom(assemblyPath)
                    .GetReferencedAssemblies()
                    .Select(x => x.FullName)
                    .ToArray();
            }
            catch
            {
                // Any failure gives an empty array, which looks the same as an assembly with no
                // references.
                return new string[0];
            }
        }

        /// <summary>
        /// Gets the assembly version form the given assembly
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <returns></returns>
        public string GetAssemblyVersion(string assemblyPath)
        {
            try
            {
                return Assembly.ReflectionOnlyLoadFrom(assemblyPath).GetName().Version.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string[] GetMTBAssembliesFromGAC(Version forVersion)
        {
            // Only the CLR 4 assembly cache under the Windows folder is searched.
            return GetMTBAssemblies(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\Microsoft.NET\assembly", forVersion);
        }

        /// <summary>
        /// Gets all relevant MTB assemblies found in the given directory and its subdirectories.
        /// </summary>
        /// <param name="path">The root path to of the directory to start searching.</param>
        /// <param name="forVersion"></param>
        /// <returns>
        /// The full paths of the assembly files found.
        /// </returns>
        public static string[] GetMTBAssemblies(string path, Version forVersion)
        {
            List<string> assemblies = new List<string>();
            DirectoryInfo root = new DirectoryInfo(path);
            if (path.Contains(forVersion.ToString()))
            {
                foreach (FileInfo item in root.GetFiles("MTB*.dll"))
                {
                    assemblies.Add(item.FullName);
                }
            }

            // These libraries are collected whatever the version.
            foreach (FileInfo item in root.GetFiles("*CZCANSRV*.dll"))
                assemblies.Add(item.FullName);
            //include HIDLibrary
            foreach (FileInfo item in root.GetFiles("HIDLibrary*.dll"))
                assemblies.Add(item.FullName);
            //include linkam                
            foreach (FileInfo item in root.GetFiles("Linkam*.dll"))
                assemblies.Add(item.FullName);

            // Depth-first recursion; a file matching several patterns is added once per pattern.
            foreach (DirectoryInfo item in root.GetDirectories())
            {
                string[] found = GetMTBAssemblies(item.FullName, forVersion);
                assemblies.AddRange(found);
            }

            return assemblies.ToArray();
        }
    }
}
