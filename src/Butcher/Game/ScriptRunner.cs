/*
 * Hosts an IronPython engine with one shared scope, into which the public types of UnityEngine and
 * of this assembly are imported. It also runs compiled level scripts from an assembly file in
 * streaming assets. Initialize must run before ExecPythonCommand. RunScript reloads the script
 * assembly whenever the file's write time is newer than the last load, then calls the public
 * static Run of the type named after the level.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using UnityEngine;
using UnityShared.Common;
using UnityShared.IO;

namespace Butcher.Game {
	public static class ScriptRunner {
		private static ScriptEngine python;
		private static ScriptScope pythonScope;

		/// <summary>
		/// Assembly that holds all the scripts from Scripts.dll
		/// </summary>
		private static Assembly scriptAssembly;
		/// <summary>
		/// MinValue makes the first RunScript always load the assembly.
		/// </summary>
		private static DateTime lastScriptWriteTime = DateTime.MinValue;
		
		/// <summary>
		/// Level "intro" maps to the type name "intro_script".
		/// </summary>
		public static string LevelNameToScriptName(string name) {
			return name + "_script";
		}

		public static void Initialize() {
			python = Python.CreateEngine();
			pythonScope = python.CreateScope();

			Assembly uAssembly = typeof(UnityEngine.Object).Assembly;
			Assembly mAssembly = Assembly.GetExecutingAssembly();
			
			ImportClassesToPython(uAssembly, python, pythonScope);
			ImportClassesToPython(mAssembly, python, pythonScope);
		}

		public static object ExecPythonCommand(string command) {
			return python.Execute(command, pythonScope);
		}
		
		public static void RunScript(string name, params object[] parameters) {
			string path = Utils.PathAddBackslash(Application.streamingAssetsPath) + "Scripts.dll_hide_from_unity";
			DateTime time = File.GetLastWriteTime(path);
			if (time > lastScriptWriteTime) {
				ReloadAssembly(path, time);
			}

			Type t = scriptAssembly.GetType(LevelNameToScriptName(name));
			if (t == null) {
				Debug.LogWarning("Script not found: " + name);
				return;
			}

			MethodInfo mi = t.GetMethod("Run", BindingFlags.Public | BindingFlags.Static);
			if (mi == null) {
				Debug.LogWarning("Static method in " + name + " script not found: Run");
				return;
			}

			// Run is static, so there is no target. The parameters must match Run's signature or
			// Invoke throws.
			mi.Invoke(null, parameters);
		}
		
		private static void ReloadAssembly(string fileName, DateTime scriptWriteTime) {
			lastScriptWriteTime = scriptWriteTime;
			Assembly currentAssembly = AppDomain.CurrentDomain.Load(ResourcesExt.LoadBin(fileName));
            
			Debug.Log("Loaded new assembly version: " + currentAssembly);

			scriptAssembly = currentAssembly;
			Debug.Log("Total assemblies loaded: " + AppDomain.CurrentDomain.GetAssemblies().Length);
            
			if (scriptAssembly == null) {
				throw new Exception("Script assembly can't be loaded.");
			}
		}

		/// <summary>
		/// Builds one import line per public, non-generic, top-level type, e.g. "import
		/// Butcher.Game.HUD as HUD", or "import X" for a type without a namespace. It runs them all
		/// in the scope so scripts can use short names. Nested types are skipped because
		/// Type.IsPublic is false for them.
		/// </summary>
		private static void ImportClassesToPython(Assembly assembly, ScriptEngine engine, ScriptScope scope) {
			engine.Runtime.LoadAssembly(assembly);
			Type[] types = assembly.GetTypes();
			StringBuilder importString = new StringBuilder();
            
			for (int i = 0; i < types.Length; i++) {
				Type type = types[i];
				if (type.IsPublic && !type.IsGenericType) {
					if (type.Namespace != null) {
						importString.AppendLine("import " + type.Namespace + "." + type.Name + " as " + type.Name);
					} else {
						importString.AppendLine("import " + type.Name);
					}
				}
			}

			ScriptSource source = engine.CreateScriptSourceFromString(importString.ToString());
			source.Execute(scope);
		}

		private static void StopScripts() {
		}
	}
}
