// Stand-in for SQL Server, for running and testing AccompanyPC on Linux: turns the T-SQL the program sends
// into MariaDB statements (EXEC/bare procedure calls into CALL with arguments placed by parameter name,
// [x] into `x`, N'..' into '..', IIF/ISNULL/GETDATE, WITH (NOLOCK), dbo., DELETE t WHERE), with the values of
// sp_executesql parameters written in as literals. It works on tokens, so text inside string literals is never
// rewritten. One translator serves one client connection (one request at a time).
using System.Text;

namespace StandIns;

/// <summary>An error in the T-SQL itself (unknown procedure parameter, too many arguments...).</summary>
public sealed class TranslateException(string message) : Exception(message);

public sealed class SqlTranslator(Func<string, IReadOnlyList<string>> procParams)
{
    // procParams: a procedure's parameter names in order, without '@'; null when there is no such procedure.
    readonly Func<string, IReadOnlyList<string>> procParams = procParams;
    IReadOnlyDictionary<string, object> bind; // parameter values of the request being translated (names with '@')

    enum K { Space, Comment, Str, NStr, Bracket, Quoted, Backtick, Word, Number, Punct }
    readonly record struct Tok(K Kind, string Text)
    {
        public bool Is(string s) => (Kind == K.Word || Kind == K.Punct) && Text.Equals(s, StringComparison.OrdinalIgnoreCase);
        public bool Sig => Kind != K.Space && Kind != K.Comment;
        public string Upper => Kind == K.Word ? Text.ToUpperInvariant() : "";
    }

    // Words that start an ordinary statement; anything else at the start of a statement may be a procedure name.
    static readonly HashSet<string> StatementWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "REPLACE", "CALL", "WITH", "SET", "DECLARE", "USE", "CREATE", "DROP",
        "ALTER", "TRUNCATE", "SHOW", "DESCRIBE", "DESC", "EXPLAIN", "BEGIN", "COMMIT", "ROLLBACK", "START", "DO",
        "GRANT", "REVOKE", "LOCK", "UNLOCK", "FLUSH", "KILL", "PREPARE", "DEALLOCATE", "LOAD", "ANALYZE", "OPTIMIZE",
        "RENAME", "SAVEPOINT", "RELEASE", "VALUES", "TABLE", "IF", "WHILE", "PRINT", "SIGNAL", "RESIGNAL", "HANDLER",
        "CHECK", "CHECKSUM", "REPAIR", "XA", "INSTALL", "UNINSTALL", "HELP", "RESET", "PURGE", "CHANGE", "GET", "BINLOG",
        "CACHE", "SHUTDOWN", "BACKUP", "LOOP", "REPEAT", "CASE", "RETURN", "LEAVE", "ITERATE", "OPEN", "CLOSE", "FETCH",
        "RAISERROR", "GO",
    };

    /// <summary>Turns one T-SQL batch into the MariaDB statements to run one after another; @names found in
    /// parameters (sp_executesql) are replaced by their values.</summary>
    public List<string> Translate(string tsql, IReadOnlyDictionary<string, object> parameters = null)
    {
        bind = parameters;
        var toks = Tokenize(tsql);
        var result = new List<string>();
        // A batch that defines a routine or trigger holds ';' inside its body: it goes over whole.
        if (DefinesRoutine(toks)) { result.Add(Rewrite(toks).Trim()); return result; }
        foreach (var stmt in Split(toks))
        {
            var sql = TranslateStatement(stmt);
            if (!string.IsNullOrWhiteSpace(sql)) result.Add(sql.Trim());
        }
        return result;
    }

    /// <summary>CALL text for a procedure called by RPC: args are (name or null, value).</summary>
    public string BuildCall(string proc, IEnumerable<(string Name, object Value)> args) =>
        Call(proc, args.Select(a => (a.Name, Literal(a.Value))).ToList());

    /// <summary>A value as a MariaDB literal; strings with quotes doubled (the session has NO_BACKSLASH_ESCAPES).</summary>
    public static string Literal(object v)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        return v switch
        {
            null or DBNull => "NULL",
            bool b => b ? "TRUE" : "FALSE",
            string s => "'" + s.Replace("'", "''") + "'",
            DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", inv) + "'",
            DateTimeOffset o => "'" + o.DateTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff", inv) + "'",
            TimeSpan t => "'" + t.ToString("c", inv) + "'",
            byte[] bytes => bytes.Length == 0 ? "''" : "X'" + Convert.ToHexString(bytes) + "'",
            double x => x.ToString("R", inv),
            float x => x.ToString("R", inv),
            IFormattable f => f.ToString(null, inv),
            _ => "'" + v.ToString().Replace("'", "''") + "'",
        };
    }

    string TranslateStatement(List<Tok> stmt)
    {
        int i = NextSig(stmt, 0);
        if (i >= stmt.Count) return "";
        var first = stmt[i];
        if (first.Is("EXEC") || first.Is("EXECUTE"))
            return ProcCall(stmt, NextSig(stmt, i + 1));
        if (first.Is("SET"))
        {
            int j = NextSig(stmt, i + 1);
            // Session options of SQL Server with no MariaDB meaning.
            if (j < stmt.Count && stmt[j].Kind == K.Word && (stmt[j].Is("NOCOUNT") || stmt[j].Upper.StartsWith("ANSI_")
                || stmt[j].Is("QUOTED_IDENTIFIER") || stmt[j].Is("ARITHABORT") || stmt[j].Is("XACT_ABORT"))) return "";
        }
        // T-SQL: a statement that starts with a name rather than a keyword calls that procedure.
        if ((first.Kind == K.Word && !first.Text.StartsWith('@') && !StatementWords.Contains(first.Text)) || first.Kind == K.Bracket)
            return ProcCall(stmt, i);
        return Rewrite(stmt);
    }

    // ---- procedure calls ----

    (string name, int next) ProcName(List<Tok> t, int i)
    {
        string name = null;
        while (i < t.Count && (t[i].Kind == K.Word || t[i].Kind == K.Bracket || t[i].Kind == K.Backtick))
        {
            name = t[i].Kind == K.Backtick ? t[i].Text.Trim('`') : t[i].Text;
            if (i + 1 < t.Count && t[i + 1].Is(".")) i += 2; else { i++; break; }
        }
        return (name, i);
    }

    string ProcCall(List<Tok> t, int i)
    {
        var (name, next) = ProcName(t, i);
        if (name == null) throw new TranslateException("Incorrect syntax near EXEC: no procedure name.");
        var args = new List<(string, string)>();
        var cur = new List<Tok>();
        int depth = 0;
        for (int k = next; k <= t.Count; k++)
        {
            if (k == t.Count || (depth == 0 && t[k].Is(",")))
            {
                var sig = cur.Where(x => x.Sig).ToList();
                if (sig.Count > 0 || k < t.Count || args.Count > 0) args.Add(Argument(sig));
                cur.Clear();
                continue;
            }
            if (t[k].Is("(")) depth++; else if (t[k].Is(")")) depth--;
            cur.Add(t[k]);
        }
        return Call(name, args);
    }

    (string, string) Argument(List<Tok> sig)
    {
        string argName = null;
        if (sig.Count >= 2 && sig[0].Kind == K.Word && sig[0].Text.StartsWith('@') && sig[1].Is("="))
        {
            argName = sig[0].Text.Substring(1);
            sig = sig.Skip(2).ToList();
        }
        if (sig.Count > 1 && (sig[^1].Is("OUTPUT") || sig[^1].Is("OUT"))) sig.RemoveAt(sig.Count - 1);
        string value;
        if (sig.Count == 0) value = "NULL";
        else if (sig.Count == 1 && sig[0].Kind == K.Word && !sig[0].Text.StartsWith('@'))
        {
            // T-SQL reads a bare word argument as a string; True/False go to bit parameters.
            value = sig[0].Upper switch
            {
                "TRUE" => "TRUE", "FALSE" => "FALSE", "NULL" or "DEFAULT" => "NULL",
                _ => "'" + sig[0].Text.Replace("'", "''") + "'",
            };
        }
        else if (sig.Count == 1 && sig[0].Kind == K.Bracket) value = "'" + sig[0].Text.Replace("'", "''") + "'";
        else value = Rewrite(sig);
        return (argName, value);
    }

    string Call(string proc, IList<(string Name, string Value)> args)
    {
        var names = procParams(proc);
        var callee = "`" + proc.Replace("`", "``") + "`";
        if (names == null)
        {
            if (args.Any(a => a.Name != null)) throw new TranslateException($"Could not find stored procedure '{proc}'.");
            return $"CALL {callee}({string.Join(", ", args.Select(a => a.Value))})";
        }
        var slots = new string[names.Count];
        int pos = 0;
        foreach (var (argName, value) in args)
        {
            int idx;
            if (argName == null)
            {
                if (pos >= names.Count) throw new TranslateException($"Procedure or function {proc} has too many arguments specified.");
                idx = pos++;
            }
            else
            {
                idx = -1;
                for (int n = 0; n < names.Count; n++)
                    if (string.Equals(names[n], argName.TrimStart('@'), StringComparison.OrdinalIgnoreCase)) { idx = n; break; }
                if (idx < 0) throw new TranslateException($"Procedure or function {proc} has no parameter named @{argName.TrimStart('@')}.");
            }
            if (slots[idx] != null) throw new TranslateException($"Procedure or function {proc} has parameter @{names[idx]} specified more than once.");
            slots[idx] = value;
        }
        return $"CALL {callee}({string.Join(", ", slots.Select(s => s ?? "NULL"))})";
    }

    // ---- general rewriting ----

    string Rewrite(List<Tok> t)
    {
        var sb = new StringBuilder();
        bool stmtStart = true;
        for (int i = 0; i < t.Count; i++)
        {
            var tok = t[i];
            int n = NextSig(t, i + 1);
            bool nextIs(string s) => n < t.Count && t[n].Is(s);
            switch (tok.Kind)
            {
                case K.Comment: sb.Append(' '); continue;
                case K.NStr: sb.Append(tok.Text); break;
                case K.Bracket:
                    if (tok.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && nextIs(".")) { i = n; continue; }
                    sb.Append('`').Append(tok.Text.Replace("`", "``")).Append('`');
                    break;
                case K.Word:
                    var u = tok.Upper;
                    if (u == "DBO" && nextIs(".")) { i = n; continue; }
                    if (tok.Text.StartsWith('@') && bind != null && bind.TryGetValue(tok.Text, out var value)) { sb.Append(Literal(value)); break; }
                    if (u == "WITH" && nextIs("("))
                    {
                        int a = NextSig(t, n + 1), b = NextSig(t, a + 1);
                        if (a < t.Count && t[a].Is("NOLOCK") && b < t.Count && t[b].Is(")")) { i = b; continue; }
                    }
                    if (nextIs("(") && u is "IIF" or "ISNULL" or "GETDATE")
                        sb.Append(u switch { "IIF" => "IF", "ISNULL" => "IFNULL", _ => "NOW" });
                    else sb.Append(tok.Text);
                    if (u == "DELETE" && stmtStart && n < t.Count && (t[n].Kind is K.Word or K.Bracket or K.Backtick) && !HasFrom(t, n))
                        sb.Append(" FROM");
                    break;
                default: sb.Append(tok.Text); break;
            }
            if (tok.Sig) stmtStart = false;
        }
        return sb.ToString();
    }

    // Whether a DELETE already names FROM (DELETE FROM t, DELETE t FROM t JOIN ...) before its WHERE.
    static bool HasFrom(List<Tok> t, int i)
    {
        int depth = 0;
        for (; i < t.Count; i++)
        {
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")")) depth--;
            else if (depth == 0 && t[i].Is("WHERE")) return false;
            else if (depth == 0 && t[i].Is("FROM")) return true;
        }
        return false;
    }

    // ---- statements ----

    static bool DefinesRoutine(List<Tok> t)
    {
        var sig = t.Where(x => x.Sig).Take(6).Select(x => x.Upper).ToList();
        if (sig.Count < 2 || sig[0] != "CREATE") return false;
        return sig.Any(w => w is "PROCEDURE" or "FUNCTION" or "TRIGGER" or "EVENT");
    }

    // Splits at ';' and, as T-SQL allows, at a line that starts a new statement.
    static List<List<Tok>> Split(List<Tok> toks)
    {
        var all = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        for (int i = 0; i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.Is("(")) depth++;
            else if (t.Is(")")) depth--;
            else if (t.Is(";") && depth <= 0) { all.Add(cur); cur = new List<Tok>(); depth = 0; continue; }
            else if (t.Kind == K.Word && depth == 0 && i > 0 && toks[i - 1].Kind == K.Space && toks[i - 1].Text.Contains('\n')
                     && cur.Any(x => x.Sig) && StartsStatement(t.Upper, cur))
            { all.Add(cur); cur = new List<Tok>(); }
            cur.Add(t);
        }
        all.Add(cur);
        return all;
    }

    static bool StartsStatement(string word, List<Tok> cur)
    {
        var sig = cur.Where(x => x.Sig).ToList();
        string first = sig[0].Upper, prev = sig[^1].Kind == K.Word ? sig[^1].Upper : sig[^1].Text;
        switch (word)
        {
            case "EXEC": case "EXECUTE": case "CALL": case "DECLARE": case "USE": case "TRUNCATE": case "INSERT": case "DELETE":
                return true;
            case "SELECT":
                if (prev is "UNION" or "ALL" or "DISTINCT" or "EXCEPT" or "INTERSECT" or "(") return false;
                if (first is "INSERT" or "REPLACE" or "CREATE" or "WITH") return sig.Any(x => x.Is("VALUES"));
                return true;
            case "UPDATE":
                return prev is not ("KEY" or "FOR");
            case "SET":
                return first is not ("UPDATE" or "INSERT" or "REPLACE");
            default:
                return false;
        }
    }

    static int NextSig(List<Tok> t, int i)
    {
        while (i < t.Count && !t[i].Sig) i++;
        return i;
    }

    static List<Tok> Tokenize(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                list.Add(new Tok(K.Space, s[start..i]));
            }
            else if (c == '-' && At(s, i + 1) == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                list.Add(new Tok(K.Comment, s[start..i]));
            }
            else if (c == '/' && At(s, i + 1) == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? s.Length : e + 2;
                list.Add(new Tok(K.Comment, s[start..i]));
            }
            else if ((c == 'N' || c == 'n') && At(s, i + 1) == '\'')
            {
                i = Quoted(s, i + 1, '\'');
                list.Add(new Tok(K.NStr, s[(start + 1)..i]));
            }
            else if (c == '\'') { i = Quoted(s, i, '\''); list.Add(new Tok(K.Str, s[start..i])); }
            else if (c == '"') { i = Quoted(s, i, '"'); list.Add(new Tok(K.Quoted, s[start..i])); }
            else if (c == '`') { i = Quoted(s, i, '`'); list.Add(new Tok(K.Backtick, s[start..i])); }
            else if (c == '[')
            {
                i = Quoted(s, i, ']');
                var inner = s[(start + 1)..Math.Max(start + 1, i - 1)].Replace("]]", "]");
                list.Add(new Tok(K.Bracket, inner));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.' ||
                       ((s[i] == '+' || s[i] == '-') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
                list.Add(new Tok(K.Number, s[start..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#' || c == '$' || c > 127)
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$' || s[i] > 127) && !char.IsWhiteSpace(s[i])) i++;
                list.Add(new Tok(K.Word, s[start..i]));
            }
            else { i++; list.Add(new Tok(K.Punct, s[start..i])); }
        }
        return list;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    // From an opening quote at i, returns the index just past the closing one (a doubled closer is an escape).
    static int Quoted(string s, int i, char close)
    {
        i++;
        while (i < s.Length)
        {
            if (s[i] == close)
            {
                if (At(s, i + 1) == close) { i += 2; continue; }
                return i + 1;
            }
            i++;
        }
        return s.Length;
    }
}
