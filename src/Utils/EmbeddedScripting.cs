using System;
using System.IO;
using Concevis.Diagnostics;
using System.CodeDom.Compiler;
using System.Reflection;

namespace SOSTAT.Services.Utils
{
    /// <summary>
    /// Compiles user filter scripts into DLLs cached in the data path's filter folder, and runs
    /// them through IScriptType1.
    /// </summary>
    public static class EmbeddedScripting
    {
        #region public methods

        /// <summary>
        /// Kompiliert den Script-Code zu einer Assembly im Filter-Verzeichnis bzw. l?dt eine
        /// bereits kompilierte Assembly, wenn diese neuer als der Code ist.
        /// </summary>
        /// <param name="sFeldNr">Name der Assembly-Datei</param>
        /// <param name="dtDat">Zeitpunkt der letzten ?nderung des Codes</param>
        /// <param name="sCode">Script-Code (C#)</param>
        /// <returns>Kompilierte Assembly oder null bei Fehlern</returns>
        public static Assembly CompileCode(string sFeldNr, DateTime dtDat, string sCode)
        {
            bool bcompiled = false;
            Assembly scriptCode = null;

            string sSostatFilePath;
            sSostatFilePath = SOSTAT.Services.Infrastructure.SOSTATRegistryService.ReadDataPath() + @"\filter\";

            if (!Directory.Exists(sSostatFilePath))
            {
                Directory.CreateDirectory(sSostatFilePath);
            }

            // The cache is keyed only by sFeldNr, so two scripts with the same number share one
            // DLL file.
            string compiledFile = sSostatFilePath + sFeldNr + ".dll";
            if (File.Exists(compiledFile))
            {
                var fileInfo = new FileInfo(compiledFile);
                // The cached DLL is reused only if it was written after the code's last change; if
                // the times are equal, it is compiled again.
                bcompiled = fileInfo.LastWriteTime > dtDat;

                // Remove old assembly if newer code is available
                if (!bcompiled)
                {
                    // The old DLL and PDB are removed first so the compiler can write the output
                    // file again.
                    File.Delete(compiledFile);
                    var compiledPdb = sSostatFilePath + sFeldNr + ".pdb";
                    if (File.Exists(compiledPdb))
                    {
                        File.Delete(compiledPdb);
                    }
                }
            }
            if (bcompiled)
            {
                // Filter wurde schon einmal compiliert
                scriptCode = Assembly.Load(File.ReadAllBytes(compiledFile));

            }
            else
            {
                #region Code kompilieren
                // Filter muss jetzt compiliert werden
                // Code Provider f?r C#-Code
                Microsoft.CSharp.CSharpCodeProvider provider =
                    new Microsoft.CSharp.CSharpCodeProvider();

                // Bereite Parameter f?r das Compilieren der Code-Datei als 
                // Assembly vor
                CompilerParameters parameters = new CompilerParameters();
                parameters.GenerateExecutable = false;
                parameters.GenerateInMemory = false;
                parameters.OutputAssembly = compiledFile;
                parameters.WarningLevel = 4;
                parameters.IncludeDebugInformation = false;
                parameters.TempFiles.KeepFiles = false;
                // Referenziert wird die ausfuehrende Programm-Assembly
                parameters.ReferencedAssemblies.Add(
                    Assembly.GetExecutingAssembly().Location
                );

                // Kompiliere Code-Datei als Assembly
                CompilerResults results =
                    provider.CompileAssemblyFromSource(parameters, new string[1]{sCode});

                // Wurden bei der Compilierung Errors durch den Compiler entdeckt?
                if (results.Errors.HasErrors)
                {
                    // gehe jede Errormitteilung durch und gib diese formatiert aus
                    string sErrorMsg = sCode + "\n";
                    foreach (CompilerError error in results.Errors)
                    {
                        // The message starts with the full script text so that the line and column
                        // numbers can be checked against it.
                        if (error.IsWarning == false)
                        {
                            sErrorMsg += error.Line + "," + error.Column + ": error " + error.ErrorNumber + ": " + error.ErrorText + "\n";
                        }
                    }
                    CTrace.TraceError(sErrorMsg);
                    // A failed compile returns null and leaves no usable DLL, so the next call
                    // compiles again.
                    return null;
                }
                if (results.Errors.HasWarnings)
                {
                    // gehe jede Errormitteilung durch und gib diese formatiert aus
                    string sWarningMsg = sCode + "\n";
                    foreach (CompilerError warning in results.Errors)
                    {
                        if (warning.IsWarning == true)
                        {
                            sWarningMsg += warning.Line + "," + warning.Column + ": warning " + warning.ErrorNumber + ": " + warning.ErrorText + "\n";
                        }
                    }
                    CTrace.TraceWarning(sWarningMsg);

                }
                scriptCode = Assembly.Load(File.ReadAllBytes(results.PathToAssembly));
                #endregion
            }
            return scriptCode;
        }


		/// <summary>
		/// F?hrt ein Script aus. 
		/// Das Script ist eine .Net-Assembly, die das Interface "IScriptType1" implementiert. Die 
		/// Methode "RunScript" liefert das Filter-Ergebnis.
		/// </summary>
		/// <param name="script">Script als Assembly(.Net-Code)</param>
		/// <param name="values">Werte, die dem Script ?bergeben werden sollen</param>
		/// <returns>Filter-Ergebnis bzw. Rechenergebnis</returns>
		public static bool? RunScript(Assembly script, params string[] values)
		{
			// The result stays null when no exported type implements IScriptType1 with a public
			// parameterless constructor.
			bool? bFilterResult=null;
			{

				// Interface-Type f?r Type-Abgleich im Assembly

				// Ermittle die Types, die im Assembly verf?gbar sind
				Type[] typeList = script.GetExportedTypes();

				// Only exported (public) types are checked.
				Type InterfaceType = typeof(ScriptingInterface.IScriptType1);

				// gehe jeden Type durch
				foreach (Type tp in typeList)
				{
					Type[] tpInterfaces = tp.GetInterfaces();
					foreach(Type tpInterface in tpInterfaces)
					{
						// ist das Interface IScriptType1 in dem Type enthalten?
						if (tpInterface == InterfaceType)
						{
							// Hole Konstruktor-Info des parameterlosen Konstruktors
							ConstructorInfo info = tp.GetConstructor(System.Type.EmptyTypes);

							if (info != null && info.IsPublic)
							{
								// Erzeuge ein neues Objekt anhand der Konstruktor-Info
								object objStdData = info.Invoke(null);

								// Ist das erzeugte Objekt auch wirklich vom Interface-Typ "IScriptType1"?  
								if (objStdData is ScriptingInterface.IScriptType1)
								{
								    // Every matching type runs, and the last one to run decides
								    // the result.
								    bFilterResult = (objStdData as ScriptingInterface.IScriptType1).RunScript(values);
								}
							}
						}
					}
				}
			}
			return bFilterResult;
		}
        #endregion
    }
}
