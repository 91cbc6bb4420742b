/*
 * Validates the modifier keywords written on a declaration and folds them into one Modifers flags
 * value, reporting problems through the shared CompilationInfo. Each public Merge method first
 * runs a per-kind Check method that rejects any modifier not allowed for that declaration kind.
 * Only if that passes does it call MergeModificators, which fuses an adjacent Protected/Friend
 * pair, reports mutually exclusive groups and duplicates, and ORs the rest together. Several Merge
 * methods then add a default access flag when none was written, and a rejected list yields 0. The
 * caller's list can be changed in place, since entries may be replaced or appended.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using System.Globalization;


namespace Dorlalix.Fore.Semantic
{
    /// <summary>
    /// Keeps no state besides the error sink, so one instance can be reused across declarations.
    /// </summary>
    class ModificatorMerger
    {

        /// <summary>
        /// Receives every error this class reports; bad modifiers show up only here, while the
        /// Merge methods just return a value.
        /// </summary>
        private CompilationInfo compilInfo;

        public ModificatorMerger(CompilationInfo info)
        {
            compilInfo = info;
        }

        // Ensures only one of the specified modifers is present in the list
        private bool EnsureOnlyOneOf(IList<ModifierDecl> modifiers, Modifers alternatives)
        {
            // Scans in list order and remembers the first member of the group it meets. A later
            // member with a different name triggers the error, while a repeat of the same modifier
            // passes here and is left to the DoubleModifier check in MergeModificators.
            bool foundOne = false;
            // This starting value is never compared, because the comparison only runs once
            // foundOne has been set.
            Modifers lastMod = Modifers.Public;
            foreach (ModifierDecl decl in modifiers)
                if ((alternatives & decl.Modifiers) == decl.Modifiers)
                    if (foundOne && lastMod.ToString().ToUpper(CultureInfo.InvariantCulture) != (decl.Modifiers.ToString().ToUpper(CultureInfo.InvariantCulture)))
                    {
                        // The message key is the same for every declaration kind and names both
                        // clashing modifiers. For example, with alternatives Abstract | Virtual
                        // and Abstract listed before Virtual, it reports "Abstract, Virtual" at
                        // Virtual's location. Only the first clash in the list is reported.
                        compilInfo.AddErrorMessage("WrongClassModifiers", decl.Location, new string[] { lastMod.ToString() + ", " +
                                                                                 decl.Modifiers.ToString() });
                        return false;
                    }
                    else
                    {
                        lastMod = decl.Modifiers;
                        foundOne = true;
                    }

            // True when exactly one distinct member of the group was found, and false when none
            // was present, so false alone does not mean an error was reported.
            return foundOne;
        }

        /// <summary>
        /// Returns true if any entry consists only of access bits; MergeEvent uses it to decide
        /// whether to add a default Private.
        /// </summary>
        private static bool CheckAvailScopeModif(IList<ModifierDecl> modifiers)//checks if modifiers has scope one
        {
            bool result = false;
            Modifers scopes = Modifers.Public | Modifers.Protected | Modifers.Private | Modifers.Friend | Modifers.ProtectedFrend;
            foreach (ModifierDecl decl in modifiers)
                if ((scopes & decl.Modifiers) == (decl.Modifiers))
                    result = true;
            return result;
        }

        // Ensures all of the specified modifers are in the list
        private bool EnsureAllOf(IList<ModifierDecl> modifiers, Modifers alternatives)
        {
            // Stops at the first entry carrying a bit outside alternatives and returns false; it
            // reports no error itself.
            foreach (ModifierDecl decl in modifiers)
                if ((alternatives & decl.Modifiers) != decl.Modifiers)
                    return false;
            return true;
        }

        // Checks all modifiers for a <code>class</code> are valid
        private bool CheckClassModificators(IList<ModifierDecl> current)
        {
            // Each entry must equal one of the listed values exactly. Every offending entry is
            // reported, not just the first, and result records whether any was.
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.Abstract) &&
                    (decl.Modifiers != Modifers.Final) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Friend) && 
                    (decl.Modifiers != Modifers.Partial))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongClassModifier", param, decl.Location);
                    result = false;
                }
            return result;
        }

        // Checks all modifiers for a <code>const</code> are valid
        private bool CheckConstModificators(IList<ModifierDecl> current)
        {
            // Const entries may only carry New or an access keyword. Protected and Friend pass
            // separately here and are fused later in MergeModificators.
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.New) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Private))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongConstModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>method</code> are valid
        private bool CheckMethodModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            foreach (ModifierDecl decl in current)
                if (decl.Modifiers == Modifers.Override)
                    EnsureAllOf(current, Modifers.Final | Modifers.Override);

            // The allowed set is the same as for properties and events.
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.New) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Private) &&
                    (decl.Modifiers != Modifers.Shared) &&
                    (decl.Modifiers != Modifers.Virtual) &&
                    (decl.Modifiers != Modifers.Final) &&
                    (decl.Modifiers != Modifers.Override) &&
                    (decl.Modifiers != Modifers.Abstract))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongMethodModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>field</code> are valid
        private bool CheckFieldModificators(IList<ModifierDecl> current)
        {
            // Fields additionally allow Readonly and Volatile, which MergeModificators then keeps
            // apart as a mutually exclusive pair.
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.New) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Private) &&
                    (decl.Modifiers != Modifers.Shared) &&
                    (decl.Modifiers != Modifers.Readonly) &&
                    (decl.Modifiers != Modifers.Volatile))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongFieldModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>property</code> are valid
        private bool CheckPropertyModificators(IList<ModifierDecl> current)
        {
            // The interface-dependent default access for properties is applied later, in
            // MergeProperty.
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.New) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Private) &&
                    (decl.Modifiers != Modifers.Shared) &&
                    (decl.Modifiers != Modifers.Virtual) &&
                    (decl.Modifiers != Modifers.Final) &&
                    (decl.Modifiers != Modifers.Override) &&
                    (decl.Modifiers != Modifers.Abstract))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongPropertyModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>event</code> are valid
        private bool CheckEventModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.New) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Private) &&
                    (decl.Modifiers != Modifers.Shared) &&
                    (decl.Modifiers != Modifers.Virtual) &&
                    (decl.Modifiers != Modifers.Final) &&
                    (decl.Modifiers != Modifers.Override) &&
                    (decl.Modifiers != Modifers.Abstract))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongEventModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>delegate</code> are valid
        private bool CheckDelegateModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            // Only Public or Friend may appear on a delegate; anything else is reported and blocks
            // merging.
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Friend))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongDelegateModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>enum</code> are valid
        private bool CheckEnumModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            // Enums accept New and the single access keywords, with no other modifiers.
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.New) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Private))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongEnumModifier", param, decl.Location);
                    result = false;
                }

            return result;
        }

        // Checks all modifiers for a <code>interface</code> are valid
        private bool CheckInterfaceModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            // Interfaces and structs accept the same three modifiers, Partial included.
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Partial))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongInterfaceModifier", param, decl.Location);
                    result = false;
                }
            return result;
        }

        // Checks all modifiers for a <code>struct</code> are valid
        private bool CheckStructModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Partial))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongStructModifier", param, decl.Location);
                    result = false;
                }
            return result;
        }

        // Checks all modifiers for a <code>global</code> are valid
        private bool CheckGlobalModificators(IList<ModifierDecl> current)
        {
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Friend))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongGlobalModifier", param, decl.Location);
                    result = false;
                    // Unlike the other Check methods, this one stops after the first bad entry, so
                    // a global with two bad modifiers produces a single error.
                    break;
                }
            return result;
        }

        // Checks all modifiers for a <code>constructor</code> are valid
        private bool CheckConstructorModificators(IList<ModifierDecl> current)
        {
            // Shared is allowed here; MergeConstructor decides afterwards whether Shared may be
            // combined with anything else.
            bool result = true;
            foreach (ModifierDecl decl in current)
                if ((decl.Modifiers != Modifers.Private) &&
                    (decl.Modifiers != Modifers.Public) &&
                    (decl.Modifiers != Modifers.Protected) &&
                    (decl.Modifiers != Modifers.Friend) &&
                    (decl.Modifiers != Modifers.Shared))
                {
                    List<string> param = new List<string>();
                    param.Add(decl.Modifiers.ToString());
                    compilInfo.AddErrorMessage("WrongConstructorModifier", param, decl.Location);
                    result = false;
                }
            return result;
        }

        // Merge list of modifiers into one value
        private Modifers MergeModificators(IList<ModifierDecl> current)
        {
            // Starts with no bits set, so an empty list merges to 0, which MergeGlobal checks to
            // add its default.
            Modifers result = (Modifers)0;

            // The explicit cast means callers must pass an actual List<ModifierDecl>, or the cast
            // throws InvalidCastException. cur and current are the same object, so the removals
            // below change both and the loop bound follows the shrinking count.
            List<ModifierDecl> cur = (List<ModifierDecl>)(current);

            // protected friend
            for(int i = 1; i < cur.Count; i++)
                if (cur[i].Modifiers == Modifers.Friend && cur[i - 1].Modifiers == Modifers.Protected)
                {
                    // An adjacent Protected followed by Friend is replaced by a single
                    // ProtectedFrend entry appended at the end, so [Protected, Friend] becomes
                    // [ProtectedFrend]. Friend followed by Protected is not fused and is caught by
                    // the access-group check below as "Friend, Protected".
                    current.Remove(current[i]);
                    current.Remove(current[i-1]);

                    // The new entry is given no Location here, unlike the entries it replaces.
                    ModifierDecl protectedFriend = new ModifierDecl();
                    protectedFriend.Modifiers = Modifers.ProtectedFrend;
                    current.Add(protectedFriend);
                }

            // Each call reports at most one clash for its group. Every group is checked even after
            // one fails, and merging continues regardless, so errors are collected without
            // stopping the result from being built.
            EnsureOnlyOneOf(current, Modifers.Shared | Modifers.Virtual | Modifers.Override);
            EnsureOnlyOneOf(current, Modifers.New | Modifers.Override);
            EnsureOnlyOneOf(current, Modifers.Abstract | Modifers.Virtual);
            EnsureOnlyOneOf(current, Modifers.Shared | Modifers.Abstract);
            EnsureOnlyOneOf(current, Modifers.Abstract | Modifers.Final);
            EnsureOnlyOneOf(current, Modifers.Private | Modifers.Abstract);
            EnsureOnlyOneOf(current, Modifers.Public | Modifers.Protected | Modifers.Private | Modifers.Friend | Modifers.ProtectedFrend);
            EnsureOnlyOneOf(current, Modifers.Readonly | Modifers.Volatile);

            // A bit already set marks the entry as a duplicate. For [Public, Shared, Public] the
            // result is Public | Shared, and the second Public is reported as DoubleModifier at
            // its own location and left out.
            foreach (ModifierDecl decl in current)
                if ((result & decl.Modifiers) == 0)
                    result |= decl.Modifiers;
                else
                {
                    compilInfo.AddErrorMessage("DoubleModifier", decl.Location, new string[] { decl.Modifiers.ToString() });
                }

            // The value can still contain modifiers whose clash was reported above; callers
            // receive it anyway.
            return result;
        }

        /// <summary>
        /// True when all bits of at least one access modifier are present in the merged value; the
        /// Merge methods use it to decide whether to add a default access.
        /// </summary>
        private static bool haveAccessModif(Modifers current)//true if have any
        {
            if ((Modifers.Public & current) == Modifers.Public ||
                (Modifers.Protected & current) == Modifers.Protected ||
                (Modifers.Friend & current) == Modifers.Friend ||
                (Modifers.ProtectedFrend & current) == Modifers.ProtectedFrend||
                (Modifers.Private & current) == Modifers.Private)
                return true;
            return false;
        }

        // Merge class modifers
        public Modifers MergeClass(IList<ModifierDecl> current, LongName name)
        {
            // The allow-list is checked first, so merging only runs on lists made of class
            // modifiers; a failing check returns 0 without merging.
            if (CheckClassModificators(current))
            {
                Modifers temp = MergeModificators(current);
                // Abstract with Final also trips the Abstract | Final group inside
                // MergeModificators, so such a class gets that clash reported as well as this
                // error at the class name.
                if ((temp & Modifers.Abstract) == Modifers.Abstract && (temp & Modifers.Final) == Modifers.Final)
                {
                    compilInfo.AddErrorMessage("AbstractFinalClass", null, name.Location);
                }
                
                Modifers result = temp;

                // A class with no access keyword defaults to Friend, so [Abstract] yields Abstract
                // | Friend.
                if (!haveAccessModif(result))
                    result |= Modifers.Friend;

                return result;
            }
            return 0;
        }

        // Merge const modifers
        public Modifers MergeConst(IList<ModifierDecl> current)
        {
            if (CheckConstModificators(current))
            {
                Modifers temp = MergeModificators(current);

                // A const with no access keyword defaults to Private.
                if (!haveAccessModif(temp))
                    temp |= Modifers.Private;
                return temp;
            }
            return 0;
        }

        // Merge method modifiers
        public Modifers MergeMethod(IList<ModifierDecl> current)
        {
            if (CheckMethodModificators(current))
            {
                // Private and Virtual are treated as exclusive only for methods, events and
                // delegates, so this extra group check runs before the shared merge.
                EnsureOnlyOneOf(current, Modifers.Private | Modifers.Virtual);
                // No default access is added for methods, so an empty list merges to 0, the same
                // value returned for a rejected list.
                return MergeModificators(current);
            }
            return 0;
        }

        // Merge field modifers
        public Modifers MergeField(IList<ModifierDecl> current)
        {
            if (CheckFieldModificators(current))
            {
                Modifers temp = MergeModificators(current);
                // Fields default to Private, so [Shared, Readonly] yields Shared | Readonly |
                // Private.
                if (!haveAccessModif(temp))
                    temp |= Modifers.Private;
                return temp;
            }
            return 0;
        }

        // Merge property modifers
        public Modifers MergeProperty(IList<ModifierDecl> current, bool isInterface)
        {
            if (CheckPropertyModificators(current))
            {
                Modifers temp = MergeModificators(current);
                // Interface properties default to Public and all others to Private.
                if (!haveAccessModif(temp))
                    temp |= isInterface ? Modifers.Public: Modifers.Private;
                return temp;
            }
            return 0;
        }

        // Merge event modifiers
        public Modifers MergeEvent(IList<ModifierDecl> current, bool isInterfase)
        {
            if (CheckEventModificators(current))
            {
                // The default Private is added to the list itself before merging, so it takes part
                // in the group checks below. Interface events get no default.
                if(!CheckAvailScopeModif(current) && !(isInterfase))
                {
                    ModifierDecl scope = new ModifierDecl(Modifers.Private);
                    // The added entry borrows the first written modifier's location so errors
                    // about it point at the declaration; with an empty list no location is
                    // assigned.
                    if (current != null && current.Count > 0)
                        scope.Location = current[0].Location;
                    // This appends to the caller's list, so the added Private stays visible after
                    // the call.
                    current.Add(scope);
                }
                EnsureOnlyOneOf(current, Modifers.Private | Modifers.Virtual);
                return MergeModificators(current);
            }
            return 0;
        }

        // Merge delegate modifiers
        public Modifers MergeDelegate(IList<ModifierDecl> current)
        {
            if (CheckDelegateModificators(current))
            {
                EnsureOnlyOneOf(current, Modifers.Private | Modifers.Virtual);
                return MergeModificators(current);
            }
            return 0;
        }

        // Merge enum modifiers
        public Modifers MergeEnum(IList<ModifierDecl> current)
        {
            if (CheckEnumModificators(current))
            {
                // Enums receive no default access.
                return MergeModificators(current);
            }
            return 0;
        }

        // Merge interface modifiers
        public Modifers MergeInterface(IList<ModifierDecl> current)
        {
            if (CheckInterfaceModificators(current))
            {
                // Interfaces receive no default access either, unlike classes and structs.
                Modifers temp = MergeModificators(current);
                return temp;
            }
            return 0;
        }

        // Merge struct modifiers
        public Modifers MergeStruct(IList<ModifierDecl> current)
        {
            if (CheckStructModificators(current))
            {
                Modifers temp = MergeModificators(current);

                Modifers result = temp;

                // Structs default to Friend, like classes.
                if (!haveAccessModif(result))
                    result |= Modifers.Friend;

                return result;
            }
            return 0;
        }

        // Merge global modifiers
        public Modifers MergeGlobal(IList<ModifierDecl> current)
        {
            if (CheckGlobalModificators(current))
            {
                Modifers temp = MergeModificators(current);
                // A merge that leaves no bits, such as an empty list, gets Public. A matching
                // entry is also appended to the caller's list, so later readers of the list see it
                // too.
                if(temp==0)
                {
                    temp|= Modifers.Public;
                    current.Add(new ModifierDecl(Modifers.Public));
                }
                return temp;
            }
            return 0;
        }

        // Merge constructor modifiers
        public Modifers MergeConstructor(IList<ModifierDecl> current)
        {
            if (CheckConstructorModificators(current))
            {
                Modifers temp = MergeModificators(current);
                // A Shared constructor must carry nothing else. [Public, Shared] reports
                // SharedNonPrivateConstructor at the first entry's location and still returns
                // Public | Shared, while [Shared] alone gains Protected and returns Shared |
                // Protected.
                if ((temp & Modifers.Shared) == Modifers.Shared)
                {
                    // The count is taken after merging, so it reflects any fusion of Protected and
                    // Friend into one entry.
                    if (current.Count > 1)
                        compilInfo.AddErrorMessage("SharedNonPrivateConstructor", current[0].Location, new string[0]);
                    else
                        temp |= Modifers.Protected;
                }
                return temp;
            }
            return 0;
        }
    }
}
