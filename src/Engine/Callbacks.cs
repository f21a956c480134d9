namespace Storage
{
	/// <summary>
	/// Told how many sectors of how many are done; answers 0 to stop the run.
	/// </summary>
	internal delegate byte ReadCallback(uint sectorNumber, uint allSectorNumber, object parameter);

	/// <summary>
	/// A run that ProgressDialog starts: 0 done, 1 stopped, other values failed.
	/// </summary>
	internal delegate int ProgressInvoker(object owner, ReadCallback progress, object parameter);

	/// <summary>
	/// A rewritten image waiting to take the place of the original.
	/// </summary>
	internal struct OperationStatus
	{
		public string TemporaryPath;
		public string TargetPath;
	}

	internal struct Type0RestoreState
	{
		public OperationStatus Status;
	}

	internal struct Type9RestoreState
	{
		public OperationStatus Status;
	}

	internal struct Type14RestoreState
	{
		public OperationStatus Status;
	}

	internal struct Type18RestoreState
	{
		public OperationStatus Status;
	}
}
