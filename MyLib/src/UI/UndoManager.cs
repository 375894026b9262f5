using System;
using System.Collections.Generic;

namespace MyLib.UI
{
	/// <summary>
	/// The undo history: records[0..position) can be undone, records[position..) redone. Records
	/// that drop out (past UndoLimit, discarded redos, Clear) are disposed.
	/// </summary>
	public class UndoManager : IDisposable
	{
		List<UndoRecord> records = new List<UndoRecord>();
		int position;
		int undoLimit = 0;

		/// <summary>
		/// Raised before a step is undone or redone, so pending work can be committed first.
		/// </summary>
		public event EventHandler Undoing;
		public event EventHandler Redoing;

		/// <summary>
		/// Raised after every change of the history: add, undo, redo, clear.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// The most steps kept; the oldest go first. 0 or less keeps all.
		/// </summary>
		public int UndoLimit
		{
			get { return undoLimit; }
			set
			{
				undoLimit = value;
				TrimToLimit();
			}
		}

		public bool CanUndo
		{
			get { return position > 0; }
		}

		public bool CanRedo
		{
			get { return position < records.Count; }
		}

		/// <summary>
		/// The record the next Undo would undo, or null.
		/// </summary>
		public UndoRecord LastUndo
		{
			get { return CanUndo ? records[position - 1] : null; }
		}

		/// <summary>
		/// Adds a step; any steps that could be redone are dropped.
		/// </summary>
		public void AddRecord(UndoRecord record)
		{
			RemoveRedos();
			records.Add(record);
			position = records.Count;
			TrimToLimit();
			OnChanged();
		}

		/// <summary>
		/// Adds the records as one step.
		/// </summary>
		public void AddComboRecord(List<UndoRecord> records)
		{
			AddRecord(new ComboUndoRecord(records));
		}

		public void Undo()
		{
			if (Undoing != null)
			{
				Undoing(this, EventArgs.Empty);
			}
			// Checked after the event, whose handlers may have added a record.
			if (!CanUndo) return;

			position--;
			records[position].Undo();
			OnChanged();
		}

		public void Redo()
		{
			if (Redoing != null)
			{
				Redoing(this, EventArgs.Empty);
			}
			if (!CanRedo) return;

			records[position].Redo();
			position++;
			OnChanged();
		}

		public void ClearRedos()
		{
			if (!CanRedo) return;
			RemoveRedos();
			OnChanged();
		}

		public void Clear()
		{
			Dispose();
			OnChanged();
		}

		public void Dispose()
		{
			foreach (UndoRecord record in records)
			{
				record.Dispose();
			}
			records.Clear();
			position = 0;
		}

		void RemoveRedos()
		{
			for (int i = position; i < records.Count; ++i)
			{
				records[i].Dispose();
			}
			records.RemoveRange(position, records.Count - position);
		}

		void TrimToLimit()
		{
			if (undoLimit <= 0) return;
			while (position > undoLimit)
			{
				records[0].Dispose();
				records.RemoveAt(0);
				position--;
			}
		}

		void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}
	}
}
