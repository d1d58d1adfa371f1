namespace Framework
{
	/// <summary>
	/// Summary description for Command.
	/// </summary>
	public interface ICommand
	{
		void DoCommand(Command cmd);

		/// <summary>
		/// AbstractControl forwards to its model only when this returns true. AfterDoCommand runs
		/// either way.
		/// </summary>
		bool BeforeDoCommand(Command cmd);
		
		void AfterDoCommand(Command cmd);
	}
}
