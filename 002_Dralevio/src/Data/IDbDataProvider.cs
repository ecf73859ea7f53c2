namespace Dralevio.Data
{
	/// <summary>
	/// Named database connections: the ADO.NET provider invariant name and the connection string of
	/// each. The overloads without a name give the default connection.
	/// </summary>
	public interface IDbDataProvider
	{
		string GetProviderName();
		string GetProviderName(string as_ConnectionName);
		string GetConnectionString();
		string GetConnectionString(string as_ConnectionName);
	}
}
