/*
 * Maps the lexer's modifier keyword tokens to Modifers values in one static table built the first
 * time the class is used. MatchModifers answers whether a token is a modifier keyword, and
 * TargetDict gives the matching Modifers value.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Has only static members and is abstract, so it is never instantiated.
    /// </summary>
    public abstract class EnumWorks
    {

        private static Dictionary<Token.Type, Modifers> InitModifers()
        {
            return new Dictionary<Token.Type, Modifers>
            {
                {Token.Type.KNew, Modifers.New},
                {Token.Type.KPublic, Modifers.Public},
                {Token.Type.KProtected, Modifers.Protected},
                {Token.Type.KPrivate, Modifers.Private},
                {Token.Type.KFriend, Modifers.Friend},
                {Token.Type.KShared, Modifers.Shared},
                {Token.Type.KReadOnly, Modifers.Readonly},
                {Token.Type.KVolatile, Modifers.Volatile},
                {Token.Type.KAbstract, Modifers.Abstract},
                {Token.Type.KFinal, Modifers.Final},
                {Token.Type.KPartial, Modifers.Partial},
                {Token.Type.KVirtual, Modifers.Virtual},
                {Token.Type.KOverride, Modifers.Override}
            };
        }

        public static bool MatchModifers(Token.Type testType)
        {
            // A token type that is not in the table, for example any keyword other than the
            // thirteen listed, gives false.
            return TargetDict.ContainsKey(testType);
        }

        /// <summary>
        /// The static initializer runs InitModifers once, and the returned dictionary is shared, so
        /// an entry added or removed through TargetDict changes MatchModifers for every caller.
        /// </summary>
        private static Dictionary<Token.Type, Modifers> targetDict = InitModifers();

        public static Dictionary<Token.Type, Modifers> TargetDict
        {
            get { return targetDict; }
        }
    }

}
