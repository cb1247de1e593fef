/*
 * Defines exceptions for SQLite failures, each carrying the SQLite result code and built through
 * static New factories, since the constructors are protected. The not-null variant can also list
 * the mapped columns that are non-nullable yet hold null on the offending object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace SQLite4Unity3d {
	public class SQLiteException : System.Exception {
		public SQLite3.Result Result { get; private set; }

		protected SQLiteException (SQLite3.Result r, string message) : base(message) {
			Result = r;
		}

		public static SQLiteException New(SQLite3.Result r, string message) {
			return new SQLiteException (r, message);
		}
	}

	public class NotNullConstraintViolationException : SQLiteException {
		public IEnumerable<TableMapping.Column> Columns { get; protected set; }

		protected NotNullConstraintViolationException (SQLite3.Result r, string message)
			: this(r, message, null, null) {

		}
		protected NotNullConstraintViolationException (SQLite3.Result r, string message, TableMapping mapping, object obj)
			: base (r, message)
		{
			if (mapping != null && obj != null) {
				// This is a deferred LINQ query, so values are read from obj only when Columns is
				// enumerated. Without both a mapping and an object, Columns stays null.
				this.Columns = from c in mapping.Columns
					where !c.IsNullable && c.GetValue (obj) == null
						select c;
			}
		}

		/// <summary>
		/// The new modifier hides the base New, so this factory returns the subclass.
		/// </summary>
		public static new NotNullConstraintViolationException New (SQLite3.Result r, string message) {
			return new NotNullConstraintViolationException (r, message);
		}

		public static NotNullConstraintViolationException New (SQLite3.Result r, string message, TableMapping mapping, object obj) {
			return new NotNullConstraintViolationException (r, message, mapping, obj);
		}

		public static NotNullConstraintViolationException New (SQLiteException exception, TableMapping mapping, object obj) {
			return new NotNullConstraintViolationException (exception.Result, exception.Message, mapping, obj);
		}
	}
}
