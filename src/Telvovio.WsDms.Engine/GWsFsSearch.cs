/*
 * Runs full-text file searches and returns the hits as a DataTable with file and path columns.
 * DoSearch picks one of two back ends from the session configuration. The first is the MSIDXS
 * Indexing Service provider, fed by BuildQuery, with each row passed to AddRow to make paths
 * relative to the user root. The second is the Windows Search provider: word lists pass through
 * WordsToContains into a CONTAINS query, and every Windows Search variant ends in the overload
 * that takes the finished SQL text. Session data supplies the scope path, the user root and the
 * back-end choice.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.OleDb;

using Telvovio.General;

namespace Telvovio.WsDms.Engine
{
	public class GWsFsSearch
	{
		private static bool IsArrNotNull( string[] words )
		{
			if( words == null ) return false;
			if( words.Length == 0 ) return false;
			return true;
		}

		private static bool IsStrNull( string s )
		{
			if( s == null ) return true;
			if( s.Trim().Length == 0 ) return true;
			return false;
		}

		/// <summary>
		/// Doubles single quotes so that a value can sit inside a quoted SQL literal; for example,
		/// O'Neil becomes O''Neil.
		/// </summary>
		private static string EscapeSqlLiteral( string s )
		{
			if( s == null ) return s;
			return s.Replace( "'", "''" );
		}

		/// <summary>
		/// Produces a query such as SELECT path, filename FROM SCOPE('C:\docs') WHERE CONTAINS('
		/// "a" AND "b" ') for path C:\docs and words {a, b}. A null, empty or whitespace-only path
		/// gives SCOPE() with no argument. The words array must not be null, because the foreach
		/// would throw.
		/// </summary>
		public static string BuildQuery( string path, string[] words )
		{
			string query;

			query = "SELECT path, filename ";

			if ( IsStrNull( path ) ) query += "FROM SCOPE() ";
			else query += "FROM SCOPE('" + EscapeSqlLiteral( path ) +"') ";

			query += "WHERE CONTAINS(' ";
			string wordsParams = string.Empty;
			foreach ( string item in words )
			{
				if ( wordsParams.Length > 0 ) wordsParams += "AND ";
				wordsParams += "\"" + EscapeSqlLiteral( item ) + "\" ";
			}

			query += wordsParams + "')";

			return query;
		}

		/// <summary>
		/// Maps both null and DBNull to the given default, so reader columns holding no value
		/// become empty strings in AddRow.
		/// </summary>
		private static string GetObjVal( object value, string sDefault )
		{
			if ( value == null ) return sDefault;
			if ( value is DBNull ) return sDefault;
			return ( value.ToString() );
		}

		/// <summary>
		/// Turns an absolute hit into a path relative to the user root, with the file name kept
		/// separately. For example, with root C:\root, path C:\root\sub\a.txt and file a.txt,
		/// cutting 7 characters gives \sub\a.txt. Dropping the 5-character file name gives \sub\,
		/// and trimming one slash from each end gives sub. The path must start with the root and
		/// end with the file name, or Substring throws.
		/// </summary>
		private static void AddRow( object path, object file, ref DataTable table, GWsSessionData SessionData )
		{
			string ssPath = GetObjVal( path, string.Empty );
			string ssFile = GetObjVal( file, string.Empty );

			int nDelLen = SessionData.UserRootPath.Length;
			ssPath = ssPath.Substring( nDelLen );
			ssPath = ssPath.Substring( 0, ssPath.Length - ssFile.Length );
			if ( ssPath.EndsWith("\\") ) ssPath = ssPath.Remove( ssPath.Length - 1 );
			if ( ssPath.StartsWith("\\") ) ssPath = ssPath.Remove( 0, 1 );

			table.Rows.Add( new object[] { ssPath, ssFile } );
		}

		public static DataTable DoSearch( ref GWsSessionData SessionData, string SearchCatalogName, string[] words )
		{
			GTrace.WL( "[DoSearch] - (GConfig.GetSearchType)" );

			// This dispatcher reads the main configuration flag, while DoSearchExpression below
			// reads the current user's flag.
			if( SessionData.CurrentConfig.MainUseIndexingS == true )
			{
				GTrace.WL( "           - (CurrentSearchType = IndexingService)" );
				return DoSearchByIndexingServices( ref SessionData, SearchCatalogName, words );
			}
			else
			{
				GTrace.WL( "           - (CurrentSearchType = WindowsSearch)" );
				// Windows Search results are capped at 1000 rows here.
				return DoSearchByWindowsSearch( ref SessionData, words, 1000 );
			}
		}

		public static DataTable DoSearchExpression( ref GWsSessionData SessionData, string SearchCatalogName, string Expression )
		{
			GTrace.WL( "[DoSearch] - (GConfig.GetSearchType)" );

			if( SessionData.CurrentConfig.CurrentUser.UseIndexingService == true )
			{
				GTrace.WL( "           - (CurrentSearchType = IndexingService)" );
				// The Indexing Service offers no expression search, so this branch returns null
				// rather than a table.
				return ( null );
			}
			else
			{
				GTrace.WL( "           - (CurrentSearchType = MSSearch)" );
				return DoSearchByWindowsSearchExpression( ref SessionData, Expression, 1000 );
			}
		}

		/// <summary>
		/// Runs a raw query against the given catalog and records each step in TraceString.
		/// Exceptions are caught and appended to the trace rather than thrown. Each row is added to
		/// resultstr as two bracketed values followed by a line break.
		/// </summary>
		public static void DoSearchByIndexingServicesTEST( string strQuery, string SearchCatalogName, out string resultstr, out string TraceString )
		{
			TraceString = "START [strQuery=" + strQuery + "] [SearchCatalogName=" + SearchCatalogName + "]\r\n";
			resultstr = "";
			try
			{
				TraceString = TraceString + "OleDbConnection connection = new OleDbConnection(Provider=MSIDXS;Data Source=" + SearchCatalogName + ");\r\n";
				using( OleDbConnection connection = new OleDbConnection("Provider=MSIDXS;Data Source=" + SearchCatalogName) )
				{
					TraceString = TraceString + "OleDbCommand command = new OleDbCommand(strQuery, connection);\r\n";
					OleDbCommand command = new OleDbCommand( strQuery, connection );
					TraceString = TraceString + "connection.Open();\r\n";
					connection.Open();
					TraceString = TraceString + "OleDbDataReader reader = command.ExecuteReader();\r\n";
					OleDbDataReader reader = command.ExecuteReader();
					TraceString = TraceString + "while (reader.Read())\r\n";
					while ( reader.Read() )
					{
						resultstr = resultstr + ( reader[0] == null ? "[<null>]" : "[ "+reader[0].ToString()+" ]" ) + ( reader[1] == null ? "[<null>]" : "[ "+reader[1].ToString()+" ]" ) + "\r\n";
					}
					TraceString = TraceString + "reader.Close();\r\n";
					reader.Close();
					TraceString = TraceString + "connection.Close();\r\n";
					connection.Close();
				}
			}
			catch (Exception ex)
			{
				TraceString = TraceString + "EXCEPTION : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n";
			}
			TraceString = TraceString + "return resultstr;\r\n";
		}

		private static DataTable DoSearchByIndexingServices( ref GWsSessionData SessionData, string SearchCatalogName, string[] words )
		{
			GTrace.WL( "[DoSearchByIndexingServices]" );
			DataTable searchTable = new DataTable( "SearchResultTable" );
			searchTable.Columns.Add( "path", System.Type.GetType("System.String") );
			searchTable.Columns.Add( "file", System.Type.GetType("System.String") );

			// A null or empty word list skips the query and returns the empty two-column table.
			if( words != null )
				if( words.Length != 0 )
				{
		GTrace.WL( "   - BuildQuery [" + SessionData.PathName + "] [" + words.Length.ToString() + "] " );
					string queryString = BuildQuery( SessionData.PathName, words );
		GTrace.WL( "   - queryString = [" + queryString + "]" );
		GTrace.WL( "   - Opening connection" );
					using( OleDbConnection connection = new OleDbConnection("Provider=MSIDXS;Data Source=" + SearchCatalogName) )
					{
						OleDbCommand command = new OleDbCommand( queryString, connection );

						connection.Open();

		GTrace.WL( "   - connected" );
		GTrace.WL( "   - execute reader" );

						OleDbDataReader reader = command.ExecuteReader();
		GTrace.WL( "   - while (reader.Read())" );
						while ( reader.Read() )
						{
							AddRow( reader[0], reader[1], ref searchTable, SessionData );
						}
		GTrace.WL( "   - reader.Close()" );
						reader.Close();
		GTrace.WL( "   - connection.Close()" );
						connection.Close();
					}
				}
			return( searchTable );
		}
		#region WINDOWS_SEARCH

		public static DataTable DoSearchByWindowsSearchExpression( ref GWsSessionData SessionData, string Expression, int maxcount )
		{
			return DoSearchByWindowsSearchExpression( SessionData.UserRootPath, Expression, maxcount );
		}

		public static DataTable DoSearchByWindowsSearch( ref GWsSessionData SessionData, string[] words, int maxcount )
		{
			return DoSearchByWindowsSearch( SessionData.UserRootPath, words, maxcount );
		}

		/// <summary>
		/// The expression is inserted into the WHERE clause as given, and only the scope is
		/// escaped.
		/// </summary>
		private static DataTable DoSearchByWindowsSearchExpression( string StrRootPat, string expression, int maxcount )
		{
			return DoSearchByWindowsSearch(
				 $"SELECT TOP { maxcount }" + Environment.NewLine +
				$"  System.ItemName " + Environment.NewLine +
				$"FROM   SystemIndex " + Environment.NewLine +
				$"WHERE " + Environment.NewLine +
				$"  {expression + Environment.NewLine}" +
				$"  AND SCOPE = '{ EscapeSqlLiteral( StrRootPat ) }'", false);
		}

		/// <summary>
		/// Returns only through the SQL overload below. Its two-argument calls resolve there
		/// because the second argument is a bool.
		/// </summary>
		public static DataTable DoSearchByWindowsSearch( string scope, string[] words, int maxcount )
		{
			GTrace.WL( $"DoSearchByWindowsSearch() - sestavení dotazu - start" );

			if( words == null )
				throw new GArgumentNullException( 24400001, "words" );

			GTrace.WL( "scope = '" + scope + "'" );
			GTrace.WL( $"words.Length = { words.Length }" );
			GTrace.WL( "string.Join(\"#\", words) = '" + string.Join( "#", words ) + "'" );
			GTrace.WL( $"maxcount = { maxcount }" );

			List<string> contains = WordsToContains( words );
			// With terms hello and big dog, this yields "hello" AND "big dog" inside
			// CONTAINS('...'). Quotes are escaped after the join, so the joining quotes are left
			// unchanged.
			string words2 = string.Join( "\" AND \"", contains );
			words2 = $"\"{ EscapeSqlLiteral( words2 ) }\"";

			// When no term survives filtering, the search is skipped and an empty table with the
			// usual columns is returned, so no query runs with an empty CONTAINS.
			if( contains.Count == 0 ) return DoSearchByWindowsSearch( string.Empty, true );

			string sql =
				$"SELECT TOP { maxcount }{ Environment.NewLine }" +
				$"  System.ItemName { Environment.NewLine }" +
				$"FROM { Environment.NewLine }" +
				$"  SystemIndex { Environment.NewLine }" +
				$"WHERE { Environment.NewLine }" +
				$"  CONTAINS('{ words2 }') { Environment.NewLine }" +
				$"  AND SCOPE = '{ EscapeSqlLiteral( scope ) }'";

			GTrace.WL( $"DoSearchByWindowsSearch() - sestavení dotazu - konec" );

			return DoSearchByWindowsSearch( sql, false );
		}

		/// <summary>
		/// Splits user phrases into search terms and keeps double-quoted parts whole. Any failure
		/// is rethrown as a GException that carries the joined input.
		/// </summary>
		private static List<string> WordsToContains( string[] words )
		{
			try
			{
				GTrace.WL( $"WordsToContains() - start" );

				List<string> arr = new List<string>();
				Regex r = new Regex("\\s+");

				// These strip a single leading or trailing whitespace or % character, not a run of
				// them.
				Regex rLeft = new Regex( @"^[\s%]" );
				Regex rRight = new Regex( @"[\s%]$" );

				List<string> skip = new List<string>()
				{
					"OR", "AND", "NOT"
				};

				foreach( string phraseFull in words )
				{
					GTrace.WL( "words.item = '" + phraseFull + "'" );
					if( phraseFull != null )
					{
						string phrase = phraseFull;
						phrase = rLeft.Replace( phrase, "" );
						phrase = rRight.Replace( phrase, "" );
						phrase = r.Replace( phrase, " " );

						List<char> sb = new List<char>();
						bool is_in_quotes = false;
						// Text outside quotes is split on spaces, and each quoted run becomes one
						// trimmed term. For example, hello "big dog" is* gives hello, an empty
						// string, big dog, an empty string and is*. An unclosed quote leaves its
						// text to the split after the loop.
						foreach( char c in phrase )
						{
							if( c == '\"' )
							{
								if( is_in_quotes )
									arr.Add( new string(sb.ToArray()).Trim() );
								else
									arr.AddRange( new string( sb.ToArray() ).Split( ' ' ) );
								sb = new List<char>();
								is_in_quotes = !is_in_quotes;
							}
							else sb.Add( c );
						}
						arr.AddRange( new string( sb.ToArray() ).Split( ' ' ) );
					}
				}

				arr.RemoveAll( ( string x ) => x == null );
				// Drops terms shorter than three characters once trailing wildcards are removed,
				// which also drops the empty strings from splitting. With the example above, is*
				// becomes is and is removed, leaving hello and big dog.
				arr.RemoveAll( ( string x ) => x.TrimEnd( '*' ).Length < 3 );
				// Bare boolean keywords are removed in any letter case, so a user cannot add
				// operators to the AND chain.
				arr.RemoveAll( ( string x ) => skip.Contains( x.ToUpper() ) );

                GTrace.WL( $"WordsToContains() - konec" );

                return arr;
			}
			catch( Exception ex )
			{
				throw new GException( 24400003, 24450001, ex, string.Join( "#", words ) );
			}
		}

		/// <summary>
		/// The entry point for every Windows Search query, whether the SQL comes from words or from
		/// an expression. Failures are wrapped in a GException that carries the SQL text.
		/// </summary>
		public static DataTable DoSearchByWindowsSearch( string sql, bool skipSearch = false )
		{
			try
			{
                GTrace.WL( $"DoSearchByWindowsSearch() - Dotaz - start" );

                GTrace.WL( "sql = '" + sql + "'" );
				GTrace.WL( $"skipSearch = { skipSearch }" );

				DataTable dt = new DataTable( "SearchResultTable" );
				// The first column takes the name of the selected property so that Fill can match
				// the result column to it by name.
				dt.Columns.Add( "System.ItemName", typeof( string ) );

				dt.Columns.Add( "path", typeof( string ) );
				// The queries here select only System.ItemName, so path keeps this empty default.
				dt.Columns["path"].DefaultValue = "";

				if( !skipSearch )
				{
					using( OleDbConnection connection = new OleDbConnection( "Provider=Search.CollatorDSO; Extended Properties=\"Application=Windows\"" ) )
					{
						OleDbCommand command = new OleDbCommand( sql, connection );
						OleDbDataAdapter adapter = new OleDbDataAdapter( command );

						connection.Open();
						adapter.Fill( dt );
						connection.Close();
					}
				}
				// The rename lets callers read a file column, the same name the Indexing Service
				// table uses.
				dt.Columns[0].ColumnName = "file";

				GTrace.WL( $"Found rows = { dt.Rows.Count }" );

				GTrace.WL( $"DoSearchByWindowsSearch() - Dotaz - konec" );

				return dt;
			}
			catch( Exception ex )
			{
				throw new GException( 24400002, 24450002, ex, sql );
			}
		}
		#endregion WINDOWS_SEARCH
	}
}
