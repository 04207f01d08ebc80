using System;
using System.Data.SqlClient;
using System.Linq;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Logging {
	/// <summary>
	/// Just an optimized version of e.ToString(). Assumes entries of the form {1:s},
	/// where first argument is not used.
	/// </summary>
	public sealed class ExceptionFormatter : ICustomFormatter {
		const string TextSeparator = "=============================================";

		public static readonly ICustomFormatter Instance = new ExceptionFormatter();

		public string Format(string format, object arg, IFormatProvider formatProvider) {
			Exception exception = arg as Exception;
			// Messages for AggregateException exposed through the InnerExceptions property.
			if(exception != null && exception is AggregateException) {
				return ((AggregateException)exception).InnerExceptions.Select(e=> e.ToLoggableString()).Join(TextSeparator);
			}
			if(arg is SqlException) {
				SqlException sqlException = (SqlException)arg;
				return sqlException.Errors.Cast<SqlError>().Select(error => string.Format("Error {0} : {1}", error.Number, error.Message))
				                                  .Join(TextSeparator);
			} 
				return arg.ToLoggableString();
		}
	}
}
