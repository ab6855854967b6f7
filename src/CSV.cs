using System.Collections.Generic;
using System.Text;

/// <summary>
/// Comma separated values: rows split on line ends, cells on commas. A cell in double quotes may
/// hold commas and line ends, and "" inside it stands for one quote. Empty lines are skipped.
/// </summary>
public static class CSV {
	public static List<List<string>> Decode( string text ) {
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder cell = new StringBuilder();
		bool quoted = false;
		// A row counts once one of its characters has been read, so a blank line adds nothing.
		bool rowStarted = false;

		for( int i = 0; i < text.Length; i++ ) {
			char c = text[i];
			if( quoted ) {
				if( c == '"' ) {
					if( i + 1 < text.Length && text[i + 1] == '"' ) {
						cell.Append( '"' );
						i++;
					} else {
						quoted = false;
					}
				} else {
					cell.Append( c );
				}
				continue;
			}

			if( c == '"' ) {
				quoted = true;
				rowStarted = true;
			} else if( c == ',' ) {
				row.Add( cell.ToString() );
				cell.Length = 0;
				rowStarted = true;
			} else if( c == '\r' || c == '\n' ) {
				if( rowStarted ) {
					row.Add( cell.ToString() );
					rows.Add( row );
					row = new List<string>();
					cell.Length = 0;
					rowStarted = false;
				}
			} else {
				cell.Append( c );
				rowStarted = true;
			}
		}

		if( rowStarted ) {
			row.Add( cell.ToString() );
			rows.Add( row );
		}
		return rows;
	}
}
