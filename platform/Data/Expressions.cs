/*
 * Builds SQL filter trees, sort lists and select statements as objects and leaves the text
 * rendering to an ISqlDialect. Each Exp subclass describes one condition and reports the bind
 * parameters it needs. JunctionExp joins two conditions with and/or, and its Parameters walks the
 * tree to collect every value. Select gathers columns, filter, sort and paging through fluent
 * setters; its ToString asks the dialect to render the filter and sort and to apply paging.
 * Parameter names must match the ones the dialect writes into the SQL text, so each Parameters
 * method works in a pair with the dialect.
 */
namespace Ellano.Data.Expressions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Ellano.Data.Sql;

    /// <summary>
    /// Base of every filter node. Not flips the condition when it is rendered, and the static
    /// helpers and operators are the usual way to build trees.
    /// </summary>
    public abstract class Exp
    {
        /// <summary>
        /// Shared across all threads and all expressions, so each generated parameter name gets a
        /// distinct suffix for the life of the process.
        /// </summary>
        private static long counter;

        public bool Not { get; set; }

        public static Exp True
        {
            // Gives an always-true 1 = 1 condition. Valueiscolumn stops the second 1 from becoming
            // a bind parameter, so this node adds no parameters. A new instance is returned on
            // each call.
            get { return new EqualExp("1", "1") { Valueiscolumn = true, Paramname = "1" }; }
        }

        public string ToString(ISqlDialect dialect)
        {
            return dialect.ToString(this);
        }

        public virtual IEnumerable<Parameter> Parameters()
        {
            return Enumerable.Empty<Parameter>();
        }

        internal static string NewParamName(string column)
        {
            // Non-word characters become underscores and a counter suffix is added. For example,
            // column "t.name" on the fifth call gives "t_name_p5". This keeps names distinct when
            // the same column appears twice in one filter.
            return Regex.Replace(column, @"\W", "_") + "_p" + Interlocked.Increment(ref counter);
        }

        public static Exp Eq(string column, object value)
        {
            return new EqualExp(column, value);
        }

        public static Exp EqString(string column, string value)
        {
            return new EqualExp(column, value);
        }

        /// <summary>
        /// Wraps the value in % on both sides, so Like("name", "ann") binds the pattern "%ann%" and
        /// matches any value that contains ann.
        /// </summary>
        public static Exp Like(string column, string value)
        {
            return new LikeExp(column, "%" + value + "%");
        }

        public static Exp And(Exp exp1, Exp exp2)
        {
            return exp1 & exp2;
        }

        /// <summary>
        /// A null side is dropped instead of being wrapped, so a filter can be built up starting
        /// from null. For example, null &amp; a gives a, and null &amp; null gives null.
        /// </summary>
        public static Exp operator &(Exp exp1, Exp exp2)
        {
            if (exp1 == null) return exp2;
            if (exp2 == null) return exp1;
            return new JunctionExp(exp1, exp2, true);
        }

        public static Exp operator |(Exp exp1, Exp exp2)
        {
            if (exp1 == null) return exp2;
            if (exp2 == null) return exp1;
            return new JunctionExp(exp1, exp2, false);
        }

        public static Exp operator !(Exp exp)
        {
            // Negation makes a shallow copy and flips Not, leaving the original node unchanged.
            // The copy shares child expressions and keeps the same parameter name.
            var copy = (Exp)exp.MemberwiseClone();
            copy.Not = !exp.Not;
            return copy;
        }
    }

    public class Column
    {
        public Column(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string ToString(ISqlDialect dialect)
        {
            return dialect.Bracket(Name);
        }
    }

    /// <summary>
    /// Compares a column with a value. The parameter name is fixed when the node is built, from the
    /// column name.
    /// </summary>
    public class EqualExp : Exp
    {
        public EqualExp(string column, object value)
        {
            Column = column;
            Value = value;
            Paramname = NewParamName(column);
        }

        public string Column { get; set; }
        public object Value { get; set; }
        public string Paramname { get; set; }
        public bool Valueiscolumn { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // When Valueiscolumn is set, no parameter is produced, as with Exp.True.
            if (!Valueiscolumn)
                yield return new Parameter(Paramname, Value);
        }
    }

    public class EqualColumnExp : Exp
    {
        public EqualColumnExp(string column1, string column2)
        {
            Column1 = new Column(column1);
            Column2 = new Column(column2);
        }

        public Column Column1 { get; set; }
        public Column Column2 { get; set; }
    }

    public class InQueryExp : EqualColumnExp
    {
        public InQueryExp(string column1, string column2) : base(column1, column2) { }
    }

    public class BetweenExp : Exp
    {
        public BetweenExp(string column, object min, object max)
        {
            Column = column;
            Min = min;
            Max = max;
        }

        public string Column { get; set; }
        public object Min { get; set; }
        public object Max { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // Names come from the column name alone, with no counter suffix: column price gives
            // price_min and price_max.
            yield return new Parameter(Column + "_min", Min);
            yield return new Parameter(Column + "_max", Max);
        }
    }

    public class InExp : Exp
    {
        public InExp(string column, object[] values)
        {
            Column = column;
            Values = values;
        }

        public InExp(string column, Select subQuery)
        {
            Column = column;
            SubQuery = subQuery;
        }

        public string Column { get; set; }
        public object[] Values { get; set; }
        public Select SubQuery { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // Each value is named by its position, so values {3, 7} on column id give id_0 and
            // id_1. When there is a subquery, its filter parameters follow.
            if (Values != null)
                for (int i = 0; i < Values.Length; i++)
                    yield return new Parameter(Column + "_" + i, Values[i]);
            if (SubQuery != null)
                foreach (var parameter in SubQuery.Parameters())
                    yield return parameter;
        }
    }

    public class InListExp : Exp
    {
        public InListExp(string column, object value)
        {
            Column = column;
            Value = value;
        }

        public string Column { get; set; }
        public object Value { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // Named after the column itself. A null value produces no parameter.
            if (Value != null)
                yield return new Parameter(Column, Value);
        }
    }

    public class JunctionExp : Exp
    {
        public JunctionExp(Exp exp1, Exp exp2, bool and)
        {
            Exp1 = exp1;
            Exp2 = exp2;
            And = and;
        }

        public Exp Exp1 { get; set; }
        public Exp Exp2 { get; set; }
        public bool And { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // Left-side parameters come first and then right-side ones, so a nested tree is walked
            // depth-first.
            return Exp1.Parameters().Concat(Exp2.Parameters());
        }
    }

    public class LGColumnExp : Exp
    {
        public LGColumnExp(string column, object value, bool equal)
        {
            Column = new Column(column);
            Value = value;
            Equal = equal;
        }

        public Column Column { get; set; }
        public object Value { get; set; }
        public bool Equal { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // Named after the column name with no suffix, unlike LGExp, and emitted even when the
            // value is null.
            yield return new Parameter(Column.Name, Value);
        }
    }

    public class LGExp : Exp
    {
        public LGExp(string column, object value, bool equal)
        {
            Column = new Column(column);
            Value = value;
            Equal = equal;
            Paramname = NewParamName(column);
        }

        public Column Column { get; set; }
        public object Value { get; set; }
        public bool Equal { get; set; }
        public bool Valueiscolumn { get; set; }
        public string Paramname { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            if (!Valueiscolumn)
                yield return new Parameter(Paramname, Value);
        }
    }

    public class LikeExp : Exp
    {
        public LikeExp(string column, string str)
        {
            Column = column;
            Str = str;
            ParamName = NewParamName(column);
        }

        public string Column { get; set; }
        public string Str { get; set; }
        public string ParamName { get; set; }
        public bool Withoutspaces { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // With Withoutspaces set, spaces are removed from the bound value, including values
            // wrapped by Exp.Like: "%a b%" becomes "%ab%". A null Str binds nothing.
            if (Str != null)
                yield return new Parameter(ParamName, Withoutspaces ? Str.Replace(" ", "") : Str);
        }
    }

    public class SubExp : Exp
    {
        public SubExp(Select subQuery, string alias)
        {
            SubQuery = subQuery;
            Alias = alias;
        }

        public Select SubQuery { get; set; }
        public string Alias { get; set; }

        public override IEnumerable<Parameter> Parameters()
        {
            // Subquery parameters are passed up so the outer statement binds them too.
            return SubQuery.Parameters();
        }
    }
}

namespace Ellano.Data.Sorting
{
    using System.Collections.Generic;
    using Ellano.Data.Enums;

    /// <summary>
    /// Orders either by a property name or by a column position. Each constructor sets only one of
    /// the two, so PropertyName is null for positional sorts and Postion is 0 for named ones.
    /// </summary>
    public class Sort
    {
        public Sort(string propertyName, SortOrder order)
        {
            PropertyName = propertyName;
            Order = order;
        }

        public Sort(int postion, SortOrder order)
        {
            Postion = postion;
            Order = order;
        }

        public string PropertyName { get; set; }
        public int Postion { get; set; }
        public SortOrder Order { get; set; }

        public string ToString(ISqlDialect dialect)
        {
            return dialect.ToString(this);
        }
    }

    /// <summary>
    /// The whole list is rendered in a single call to the dialect.
    /// </summary>
    public class SortList : List<Sort>
    {
        public string ToString(ISqlDialect dialect)
        {
            return dialect.ToString(this);
        }
    }
}

namespace Ellano.Data.Sql
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sorting;

    /// <summary>
    /// Fluent builder in which each setter returns the same instance. Repeated Where or OrderBy
    /// calls replace the earlier value, while repeated Columns calls add to the list.
    /// </summary>
    public class Select
    {
        private readonly List<string> columns = new List<string>();
        private bool distinct;
        private Exp filter;
        private SortList sort;
        /// <summary>
        /// Zero means no row limit. Both paging values are passed to the dialect unchanged.
        /// </summary>
        private int maxResults;
        private int firstResult;

        public Select(string from)
        {
            From = from;
        }

        public string From { get; private set; }

        public Select Columns(params string[] names)
        {
            columns.AddRange(names);
            return this;
        }

        public Select Distinct()
        {
            distinct = true;
            return this;
        }

        public Select Where(Exp exp)
        {
            filter = exp;
            return this;
        }

        public Select OrderBy(SortList sortList)
        {
            sort = sortList;
            return this;
        }

        public Select SetFirstResult(int offset)
        {
            firstResult = offset;
            return this;
        }

        public Select SetMaxResults(int max)
        {
            maxResults = max;
            return this;
        }

        public List<Parameter> Parameters()
        {
            // Only the filter's parameters are collected. A missing filter gives an empty list.
            return filter == null ? new List<Parameter>() : filter.Parameters().ToList();
        }

        public string ToString(ISqlDialect dialect)
        {
            var sql = new StringBuilder("select ");
            if (distinct) sql.Append("distinct ");
            sql.Append(columns.Count == 0 ? "*" : string.Join(", ", columns));
            sql.Append(" from ").Append(From);
            if (filter != null) sql.Append(" where ").Append(filter.ToString(dialect));
            // When a row limit is set but the sort is null or empty, "order by (select null)" is
            // added. This way an order by clause is still present for the paging the dialect adds
            // next.
            if (sort != null && sort.Count > 0) sql.Append(" order by ").Append(sort.ToString(dialect));
            else if (maxResults > 0) sql.Append(" order by (select null)");
            // Runs last so the dialect can add paging after the order by clause, by editing the
            // builder in place.
            dialect.SetPagging(sql, maxResults, firstResult);
            return sql.ToString();
        }
    }
}
