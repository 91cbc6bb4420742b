namespace Dorlalix.Fore.Util
{
	/// <summary>
	/// IMetabaseHolder is an interface for Metabase and CompiledMetabase holders.
	/// </summary>
	public interface IMetabaseHolderAbstract
	{
		/// <summary>Gets or sets Metabase for current compile unit.</summary>
		object MetabaseAbstract { get; set; }
	}

}
