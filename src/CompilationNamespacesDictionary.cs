/*
 * Keeps the namespace names added to a compilation, split into a system set and a local set.
 * CompilationNamespacesDictionary wraps a case-insensitive dictionary. CompilationNamespaces holds
 * two of them and routes Add and GetAll by the bSystem flag, while ContainsKey and Clear walk both
 * sets through ChainDirection.
 */
using System;
using System.Collections.Generic;

namespace Dorlalix.Fore
{
    public class CompilationNamespacesDictionary
    {
        /// <summary>
        /// Keys compare with InvariantCultureIgnoreCase, so "System.IO" and "system.io" count as
        /// one name.
        /// </summary>
        IDictionary<string,string> values = new Dictionary<string,string>(StringComparer.InvariantCultureIgnoreCase);

        private IDictionary<string, string> GetValues()
        {
            return values;
        }

        public IEnumerable<KeyValuePair<string, string>> GetAll()
        {
            return GetValues();
        }

        public void Add(string Key)
        {
            // The name is stored as both key and value, so GetAll yields it as first added. Adding
            // a name already present, in any letter case, throws ArgumentException.
            GetValues().Add(Key, Key);
        }

        public bool ContainsKey(string Key)
        {
            return GetValues().ContainsKey(Key);
        }

        public void Clear()
        {
            GetValues().Clear();
        }
    }

    public class CompilationNamespaces
    {
        CompilationNamespacesDictionary sys;
        CompilationNamespacesDictionary loc;

        public CompilationNamespaces()
        {
            loc = new CompilationNamespacesDictionary();
            sys = new CompilationNamespacesDictionary();
        }

        CompilationNamespacesDictionary GetValues(bool bSystem)
        {
            if (bSystem)
            {
                return sys;
            }

            return loc;
        }

        public IEnumerable<KeyValuePair<string, string>> GetAll(bool bSystem)
        {
            return GetValues(bSystem).GetAll();
        }

        public void Add(bool bSystem, string Key)
        {
            GetValues(bSystem).Add(Key);
        }

        public bool ContainsKey(string Key)
        {
            // The loop starts at ChainDirection.System, which picks the system set, and every
            // later value picks the local set. The first hit returns true.
            for (ChainDirection cd = ChainDirection.System; cd <= ChainDirection.Local; cd++)
            {
                CompilationNamespacesDictionary Dict = GetValues(cd == ChainDirection.System);

                if (Dict.ContainsKey(Key))
                {
                    return true;
                }
            }

            return false;
        }

        public void Clear()
        {
            for (ChainDirection cd = ChainDirection.System; cd <= ChainDirection.Local; cd++)
            {
                CompilationNamespacesDictionary Dict = GetValues(cd == ChainDirection.System);
                Dict.Clear();
            }
        }
    }
}
