/*
 * Builds the ordered list of compiler phases to run up to a chosen last phase. One table maps each
 * phase to its class, and another lists, for each stop phase, the phases to run in order.
 * CreatePhases walks that list and creates a fresh instance of each class.
 */
using System;
using System.Collections.Generic;

namespace Dorlalix.Fore
{
    /// <summary>
    /// Factory which construct default phases.
    /// Default phases is:
    /// <br />PhaseType.Lexer:LexerPhase
    /// <br />PhaseType.Parser:ParserPhase
    /// <br />PhaseType.Semantic:SemanticPhase
    /// <br />PhaseType.CodeGen:CodeGenPhase
    /// <br />PhaseType.CodeDom:CodeDomPhase
    /// </summary>
	public class DefaultPhaseFactory : AbstractPhaseFactory
	{
        private static readonly Dictionary<PhaseType, Type> types = InitTypes();

        private static Dictionary<PhaseType, Type> InitTypes()
        {
            var ret = new Dictionary<PhaseType, Type>();
            ret[PhaseType.Lexer] = typeof(LexerPhase);
            ret[PhaseType.Parser] = typeof(ParserPhase);
            ret[PhaseType.Semantic] = typeof(SemanticPhase);
            ret[PhaseType.CodeGen] = typeof(CodeGenPhase);
            ret[PhaseType.CodeDom] = typeof(CodeDomPhase);
            return ret;
        }

        /// <summary>
        /// CodeGen and CodeDom both follow Lexer, Parser and Semantic, but they exclude each other.
        /// The phases are stored as ints and cast back in CreatePhases.
        /// </summary>
        private static readonly Dictionary<PhaseType, int[]> phases = InitPhases();

        private static Dictionary<PhaseType, int[]> InitPhases()
        {
            var ret = new Dictionary<PhaseType, int[]>();
            ret[PhaseType.Lexer] = new []{(int)PhaseType.Lexer};
            ret[PhaseType.Parser] = new []{(int)PhaseType.Lexer, (int)PhaseType.Parser};
            ret[PhaseType.Semantic] = new []{(int)PhaseType.Lexer, (int)PhaseType.Parser, (int)PhaseType.Semantic};
            ret[PhaseType.CodeGen] = new []{(int)PhaseType.Lexer, (int)PhaseType.Parser, (int)PhaseType.Semantic, (int)PhaseType.CodeGen};
            ret[PhaseType.CodeDom] = new []{(int)PhaseType.Lexer, (int)PhaseType.Parser, (int)PhaseType.Semantic, (int)PhaseType.CodeDom};
            return ret;
        }

		/// <summary>
		/// A stop phase with no entry throws KeyNotFoundException, and each phase class needs a
		/// public parameterless constructor. For example, Semantic yields new LexerPhase,
		/// ParserPhase and SemanticPhase objects on every call.
		/// </summary>
		public override IList<ICompilationPhase> CreatePhases(PhaseType stopPhase)
		{
		    var ret = new List<ICompilationPhase>();
		    var list = phases[stopPhase];
		    foreach (var item in list)
		    {
                var type = (PhaseType)item;
		        ret.Add((ICompilationPhase)Activator.CreateInstance(types[type]));
		    }
		    return ret;
		}
	}
}
