using System;
using System.Collections.Generic;

namespace MyLib.UI
{
	/// <summary>
	/// One step of the undo history. A record keeps the state from before the step; undo and
	/// redo both swap it with the live state (SwapData), so after an undo it holds the state to
	/// redo to.
	/// </summary>
	public abstract class UndoRecord : IDisposable
	{
		public string Description { get; set; }

		/// <summary>
		/// Exchanges the stored state with the live one.
		/// </summary>
		protected virtual void SwapData()
		{
		}

		public virtual void Undo()
		{
			SwapData();
		}

		public virtual void Redo()
		{
			SwapData();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// Several records undone and redone as one step: undo runs them last to first, redo first
	/// to last.
	/// </summary>
	internal class ComboUndoRecord : UndoRecord
	{
		List<UndoRecord> records;

		public ComboUndoRecord(List<UndoRecord> records)
		{
			this.records = new List<UndoRecord>(records);
			Description = records.Count > 0 ? records[records.Count - 1].Description : "";
		}

		public override void Undo()
		{
			for (int i = records.Count - 1; i >= 0; --i)
			{
				records[i].Undo();
			}
		}

		public override void Redo()
		{
			foreach (UndoRecord record in records)
			{
				record.Redo();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (UndoRecord record in records)
				{
					record.Dispose();
				}
				records.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
