using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalriVia
{
	/// <summary>
	/// Load our dependency libraries and everything they refer to
	/// </summary>
	public class FastReportLoader
	{
		// returns a semicolon separated list of loaded assemblies
		public static string Load()
		{
			List<string> loaded = new List<string>();
			Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
			AssemblyName[] list = new AssemblyName[1];
			// Every assembly already in the domain is a root; its references are followed
			// recursively.
			for (int i=0; i<assemblies.Length; i++) {
				list[0] = assemblies[i].GetName();
				LoadAssemblies(list, loaded);
			}
			string rv = "";
			for (int i=0; i<loaded.Count; i++)
				rv += loaded[i]+";";
			return rv;
		}

		// load any referred assemblies that we don't already have
		private static void LoadAssemblies(AssemblyName[] list, List<string> loaded)
		{
			for (int i = 0; i < list.Length; i++) {
				AssemblyName name = list[i];
				var key = name.Name+"="+name.CodeBase+"/"+name.FullName;
				// The key joins name, code base and full name, so each assembly is loaded once and
				// reference cycles end.
				if (!loaded.Contains(key)) {
					loaded.Add(key);
					LoadAssemblies(System.AppDomain.CurrentDomain.Load(name).GetReferencedAssemblies(), loaded);
				}
			}
		}
	}
}
