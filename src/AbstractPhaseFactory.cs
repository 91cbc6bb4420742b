using System.Collections.Generic;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Фабрика для создания фаз компиляции
	/// </summary>
	public abstract class AbstractPhaseFactory
	{
		#region Static Members

		/// <summary>
		/// A single shared factory; it is always the default implementation.
		/// </summary>
		private static readonly AbstractPhaseFactory instance = new DefaultPhaseFactory();

		/// <summary>
		/// Получить экземпляр фабрики
		/// </summary>
		public static AbstractPhaseFactory Instance
		{
			get { return instance; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the ordered phase list, ending at stopPhase.
		/// </summary>
		public abstract IList<ICompilationPhase> CreatePhases(PhaseType stopPhase);

		#endregion
	}
}
