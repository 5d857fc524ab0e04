namespace scopy2
{
	class Program
	{
		/// <summary>
		/// Entry point. It does nothing and the process exits with code 0.
		/// </summary>
		static void Main(string[] args)
		{
		}
	}
}
