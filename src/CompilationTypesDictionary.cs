/*
 * Maps full type names to loaded System.Type objects for a compilation, kept in a system map and a
 * local map. CompilationTypes picks a map by the bSystem flag when adding. When looking up, it
 * searches the system map before the local one.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore
{
    public class CompilationTypesDictionary
    {
        IDictionary<string, System.Type> values = new Dictionary<string, System.Type>(StringComparer.InvariantCultureIgnoreCase);

        IDictionary<string, System.Type> GetValues()
        {
            return values;
        }

        public IEnumerable<KeyValuePair<string, System.Type>> GetAll()
        {
            return GetValues();
        }

        public void Add(System.Type Value)
        {
            // Reflection writes nested types as "Outer+Inner", and replacing '+' gives
            // "Outer.Inner", the dotted form used as the key. Keys ignore case, and a second type
            // with the same key makes Add throw ArgumentException.
            string KeyString = Value.FullName.Replace('+', '.');
            GetValues().Add(KeyString, Value);
        }

        public bool TryGetValue(ImportDecl Import, string FullName, out System.Type Result)
        {
            // The lookup key is FullName alone, matched in the same case-insensitive way as the
            // stored dotted keys.
            bool Match = GetValues().TryGetValue(FullName, out Result);
            return Match;
        }
    }

    public class CompilationTypes
    {
        CompilationTypesDictionary loc;
        CompilationTypesDictionary sys;

        public CompilationTypes()
        {
            loc = new CompilationTypesDictionary();
            sys = new CompilationTypesDictionary();
        }

        CompilationTypesDictionary GetValues(bool bSystem)
        {
            if (bSystem)
            {
                return sys;
            }

            return loc;
        }

        public IEnumerable<KeyValuePair<string, System.Type>> GetAll(bool bSystem)
        {
            return GetValues(bSystem).GetAll();
        }

        public void Add(bool bSystem, System.Type Value)
        {
            CompilationTypesDictionary Dict = GetValues(bSystem);
            Dict.Add(Value);
        }

        public bool TryGetValue(ImportDecl Import, string FullName, out System.Type Result)
        {
            // A type found in the system map wins over one of the same name in the local map.
            for (ChainDirection cd = ChainDirection.System; cd <= ChainDirection.Local; cd++)
            {
                bool bSystem = (cd == ChainDirection.System);
                CompilationTypesDictionary Dict = GetValues(bSystem);

                if (Dict.TryGetValue(Import, FullName, out Result))
                {
                    return true;
                }
            }

            // Result must be assigned on this path too, because the compiler cannot prove that the
            // loop body runs.
            Result = null;
            return false;
        }
    }
    
}
