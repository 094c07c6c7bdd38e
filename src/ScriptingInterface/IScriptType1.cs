/*
 * Declares a script entry point that takes any number of string arguments and returns a bool.
 */
using Concevis.Data.Common.Entities;
using System.Security.Cryptography;

namespace ScriptingInterface
{
    public interface IScriptType1
    {
        bool RunScript(params string[] values);
    }
}
