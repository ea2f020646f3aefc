// Galmevo.Utils: undo transactions that record the states of added, edited and deleted entities and restore them.
using System;
using System.Collections.Generic;

namespace Galmevo.Utils
{
	/// <summary>
	/// What an entity gives the undo manager: a copy of its state (Clone), taking a state back
	/// (AssignData), and leaving or re-entering its owner.
	/// </summary>
	public interface IUndoEntity : ICloneable
	{
		void AssignData(object anObj, UndoManager.AssignDataType assignType);

		/// <summary>Takes back an add: the entity leaves its owner.</summary>
		void UndoRemove();

		/// <summary>Takes back a delete: the entity is put back into its owner.</summary>
		void UndoRestore();
	}

	/// <summary>
	/// One recorded change of an entity inside a transaction.
	/// </summary>
	public class UndoOperation
	{
		/// <summary>The kind of change (several names are used for the same kind).</summary>
		public enum UndoOperationType
		{
			Edit = 0, EDIT = Edit,
			Add = 1, AddData = Add, dotAdd = Add, uotEntityAdd = Add,
			Delete = 2,
			UPLOP_ADDDELETE = 3,
			USER_UNDOABLE = 4,
		}

		public UndoOperationType Operation { get; }
		public IUndoEntity Entity { get; }

		/// <summary>The entity's state before an edit.</summary>
		public object State { get; }

		public UndoOperation(UndoOperationType operation, IUndoEntity entity, object state)
		{
			Operation = operation;
			Entity = entity;
			State = state;
		}

		/// <summary>Takes the change back.</summary>
		public void Undo()
		{
			switch (Operation)
			{
				case UndoOperationType.Add:
					Entity.UndoRemove();
					break;
				case UndoOperationType.Delete:
					Entity.UndoRestore();
					break;
				default:
					Entity.AssignData(State, UndoManager.AssignDataType.Undo);
					break;
			}
		}
	}

	/// <summary>
	/// Groups the changes of a command into a transaction: Begin, mark each entity before it changes,
	/// Commit. Undo takes back the last committed transaction; Abort takes back the open one.
	/// Transactions may nest; only the outermost Commit closes the transaction.
	/// </summary>
	public class UndoManager
	{
		/// <summary>How much of an object's data AssignData copies (several names are used for the same kind).</summary>
		public enum AssignDataType
		{
			Normal = 0,
			All = 1, adFull = All,
			Undo = 2,
			AssignCopy = 3,
		}

		private class Transaction
		{
			public string Name;
			public readonly List<UndoOperation> Operations = new List<UndoOperation>();
			public readonly HashSet<IUndoEntity> Marked = new HashSet<IUndoEntity>();
		}

		private readonly List<Transaction> _Done = new List<Transaction>();
		private Transaction _Current;
		private int _Depth;

		/// <summary>The most transactions kept for undo.</summary>
		public int MaxLevels { get; set; } = 100;

		public bool CanUndo => _Done.Count > 0;

		/// <summary>The name of the transaction Undo would take back, or null.</summary>
		public string UndoName => CanUndo ? _Done[_Done.Count - 1].Name : null;

		public bool InTransaction()
		{
			return _Current != null;
		}

		public void BeginTransaction(string name)
		{
			if (_Depth++ == 0)
				_Current = new Transaction { Name = name };
		}

		public void CommitTransaction()
		{
			if (_Depth == 0)
				return;
			if (--_Depth > 0)
				return;
			if (_Current.Operations.Count > 0)
			{
				_Done.Add(_Current);
				if (_Done.Count > MaxLevels)
					_Done.RemoveAt(0);
			}
			_Current = null;
		}

		/// <summary>Closes the open transaction and takes back what it recorded.</summary>
		public void AbortTransaction()
		{
			Transaction t = _Current;
			_Current = null;
			_Depth = 0;
			if (t != null)
				UndoTransaction(t);
		}

		/// <summary>Takes back the last committed transaction; false when there is none.</summary>
		public bool Undo()
		{
			if (!CanUndo || InTransaction())
				return false;
			Transaction t = _Done[_Done.Count - 1];
			_Done.RemoveAt(_Done.Count - 1);
			UndoTransaction(t);
			return true;
		}

		public void Clear()
		{
			_Done.Clear();
			_Current = null;
			_Depth = 0;
		}

		private static void UndoTransaction(Transaction t)
		{
			for (int i = t.Operations.Count - 1; i >= 0; i--)
				t.Operations[i].Undo();
		}

		private void Mark(object entity, UndoOperation.UndoOperationType operation)
		{
			IUndoEntity e = entity as IUndoEntity;
			if (_Current == null || e == null)
				return;
			// An entity added or already saved in this transaction keeps its first record.
			if (operation == UndoOperation.UndoOperationType.Edit && _Current.Marked.Contains(e))
				return;
			_Current.Marked.Add(e);
			object state = operation == UndoOperation.UndoOperationType.Edit ? e.Clone() : null;
			_Current.Operations.Add(new UndoOperation(operation, e, state));
		}

		/// <summary>Records a new entity: undo removes it.</summary>
		public void MarkForAddUndo(object entity)
		{
			Mark(entity, UndoOperation.UndoOperationType.Add);
		}

		/// <summary>Records the entity's state before it changes: undo restores it.</summary>
		public void MarkForEditUndo(object entity)
		{
			Mark(entity, UndoOperation.UndoOperationType.Edit);
		}

		/// <summary>Records a deleted entity: undo puts it back.</summary>
		public void MarkForDeleteUndo(object entity)
		{
			Mark(entity, UndoOperation.UndoOperationType.Delete);
		}
	}
}
