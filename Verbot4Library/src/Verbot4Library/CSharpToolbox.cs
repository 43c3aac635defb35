using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Reflection;
using Microsoft.CSharp;

namespace Verbot4Library
{
	/// <summary>
	/// Assembles the functions of its code modules into one C# class and compiles it in memory.
	/// </summary>
	public class CSharpToolbox
	{
		public delegate void CompileError(string errorText, string lineText);
		public delegate void CompileWarning(string warningText, string lineText);
		public event CompileError OnCompileError;
		public event CompileWarning OnCompileWarning;

		public const string ClassName = "Verbot4Code";
		public ArrayList CodeModules = new ArrayList();
		/// <summary>
		/// Extra members put into the class after the functions, such as the knowledge base's
		/// condition methods.
		/// </summary>
		public string ExtraCode = "";
		public string Code = "";
		public Assembly CompiledAssembly;

		public void AssembleCode()
		{
			Code = "using System;\r\nusing System.Collections;\r\n\r\npublic class " + ClassName + "\r\n{\r\n";
			foreach (CodeModule codeModule in CodeModules)
			{
				foreach (Function function in codeModule.Functions)
				{
					Code += "\tpublic static " + function.ReturnType + " " + function.Name + "(" + function.Parameters + ")\r\n\t{\r\n" + function.Code + "\r\n\t}\r\n";
				}
			}
			Code += ExtraCode + "}\r\n";
		}

		/// <summary>
		/// True when the assembled code compiles; each error and warning is raised with the text
		/// of its line.
		/// </summary>
		public bool Compile()
		{
			AssembleCode();
			return CompileCode();
		}

		/// <summary>
		/// Compiles Code as it stands, such as the code kept in a compiled knowledge base.
		/// </summary>
		public bool CompileCode()
		{
			CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll" });
			parameters.GenerateInMemory = true;
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, Code);
			string[] lines = Code.Replace("\r\n", "\n").Split('\n');
			foreach (CompilerError error in results.Errors)
			{
				string lineText = (error.Line > 0 && error.Line <= lines.Length) ? lines[error.Line - 1] : "";
				string text = "Line " + error.Line + ": " + error.ErrorText;
				if (error.IsWarning && OnCompileWarning != null)
				{
					OnCompileWarning(text, lineText);
				}
				else if (!error.IsWarning && OnCompileError != null)
				{
					OnCompileError(text, lineText);
				}
			}
			CompiledAssembly = results.Errors.HasErrors ? null : results.CompiledAssembly;
			return !results.Errors.HasErrors;
		}
	}
}
