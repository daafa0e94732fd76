/*
 * Renders expression trees, sort lists, paging and identity lookup as T-SQL text. Values are never
 * put into the SQL text. Expressions refer to @ parameters instead, named after a column
 * (price_min, status_0) or an explicit parameter name. Nested parts call their own ToString(this),
 * so a whole tree is rendered recursively through this dialect. Bracket returns names unchanged,
 * so identifiers are not quoted.
 */
namespace Ellano.Data.DbProviders.MsSqlDbProvider {
    using System;
    using System.Text;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sorting;
    using Ellano.Data.Sql;

    public class SqlDialect : ISqlDialect {
        #region Public Properties

        public string InsertOrReplace {
            get { return "insert"; }
        }

        public string GetIdentityQuery {
            // {{pkcolumn}} and {{tablename}} are placeholders to be filled in. SCOPE_IDENTITY only
            // sees identities from the current scope, so this select must run in the same batch as
            // the insert.
            get { return ";select {{pkcolumn}} from {{tablename}} where {{pkcolumn}}=SCOPE_IDENTITY()"; }
        }

        public virtual Boolean SupportNotNamedParameters {
            get { return false; }
        }

        public char ParameterSymbol {
            get { return '@'; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// For ["a","b"] this gives "isnull(a, '') +isnull(b, '') " because only the trailing plus
        /// sign is trimmed. An empty array gives "". Nulls become empty strings, so one null column
        /// does not make the whole concatenation null.
        /// </summary>
        public string ConcatColumns(string[] columns) {
            string res = "";
            for (int i = 0; i < columns.Length; i++) {
                res += "isnull(" + columns[i] + ", '') +";
            }
            return res.Trim('+');
        }

        public string Bracket(string name) {
            return name;
        }

        /// <summary>
        /// Does nothing when max is zero or negative. Max 20 with offset 40 appends " offset 40
        /// rows fetch next 20 rows only". SQL Server accepts OFFSET/FETCH only after an ORDER BY.
        /// </summary>
        public void SetPagging(StringBuilder select, int max, int offset) {
            if ((0 < max)) {
                select.AppendFormat(" offset {0} rows", offset);
                select.AppendFormat(" fetch next {0} rows only", max);
            }
        }

        #endregion

        #region ToString

        public string ToString(Exp expression) {
            string res = "";

            if (expression is BetweenExp) {
                BetweenExp between = expression as BetweenExp;
                string column = Bracket(between.Column);
                // Column price renders as "price  between @price_min and @price_max".
                res = string.Format("{0} {1} between @{2} and @{3}", column, expression.Not ? "not " : string.Empty, column + "_min", column + "_max");
            }
            else if (expression is EqualColumnExp) {
                EqualColumnExp exp = expression as EqualColumnExp;
                res = string.Format("{0} {1} {2}", exp.Column1.ToString(this), expression.Not ? "<>" : "=", exp.Column2.ToString(this));
            }
            else if (expression is EqualExp) {
                EqualExp equal = expression as EqualExp;
                string valuename = equal.Paramname;
                string usesymbol = "@";

                // When the value is a column, the @ prefix is dropped, so the right side is an
                // identifier rather than a parameter.
                if (equal.Valueiscolumn)
                    usesymbol = "";

                res = expression.Not ? string.Format("{0}<>" + usesymbol + "{1}", equal.Column, valuename) : string.Format("{0}=" + usesymbol + "{1}", equal.Column, valuename);
            }
            else if (expression is InExp) {
                InExp inExp = expression as InExp;

                // This will fail queries though, like "where x in ()" 
                // giving the error "incorrect syntax near ')'".
                if (inExp.Values != null && inExp.Values.Length == 0)
                    return "1 = 0";

                StringBuilder sb = new StringBuilder();
                string column = inExp.Column;
                string columnWithDialect = Bracket(column);

                sb.AppendFormat("{0} {1}in (", columnWithDialect, expression.Not ? "not " : string.Empty);

                StringBuilder pnames = new StringBuilder();
                if (inExp.Values != null) {
                    for (int i = 0; i < inExp.Values.Length; i++) {
                        // Values of length 2 on column status give "status in
                        // (@status_0,@status_1)". The trailing comma is trimmed below.
                        string name = columnWithDialect + "_" + i.ToString();

                        sb.AppendFormat("@{0},", name);

                    }
                }

                // A subquery is written inside the same parentheses, after any parameter
                // placeholders.
                if (inExp.SubQuery != null) {
                    sb.Append(inExp.SubQuery.ToString(this));
                }

                res = sb.ToString().TrimEnd(',') + ")";
            }
            else if (expression is InListExp) {
                InListExp exp = expression as InListExp;
                string column = exp.Column;
                string columnWithDialect = Bracket(column);

                string paramname = columnWithDialect;

                // Despite the type name, this handles a single value: a null Value renders "is
                // null" or "is not null", and any other value binds @column.
                res = exp.Value == null ? string.Format("{0} {1}", columnWithDialect, expression.Not ? "is not null" : "is null")
                            : string.Format("{0} {1} @{2}", columnWithDialect, expression.Not ? "<> " : "= ", paramname);
            }
            else if (expression is InQueryExp) {
                InQueryExp exp = expression as InQueryExp;
                res = string.Format("{0} {1} {2}", exp.Column1.ToString(this), expression.Not ? "<>" : "=", exp.Column2.ToString(this));
            }
            else if (expression is JunctionExp) {
                JunctionExp exp = expression as JunctionExp;
                // A child junction is wrapped in parentheses only when its and/or differs from
                // this one's. Without that, operator precedence would change the meaning. Negation
                // swaps and/or and negates each side, the De Morgan form.
                string format = exp.Exp1 is JunctionExp && ((JunctionExp)exp.Exp1).And != exp.And ? "({0})" : "{0}";
                format += " {1} ";
                format += exp.Exp2 is JunctionExp && ((JunctionExp)exp.Exp2).And != exp.And ? "({2})" : "{2}";

                return expression.Not ? string.Format(format, (!exp.Exp1).ToString(this), exp.And ? "or" : "and", (!exp.Exp2).ToString(this))
                    : string.Format(format, exp.Exp1.ToString(this), exp.And ? "and" : "or", exp.Exp2.ToString(this));
            }
            else if (expression is LGColumnExp) {
                LGColumnExp lg = expression as LGColumnExp;

                // The parameter is named after the rendered column, so "age <= @age" needs a
                // parameter called age.
                return expression.Not ? string.Format("{0} >{1} @{0}", lg.Column.ToString(this), lg.Equal ? "=" : string.Empty)
                   : string.Format("{0} <{1} @{0}", lg.Column.ToString(this), lg.Equal ? "=" : string.Empty);

            }
            else if (expression is LGExp) {
                LGExp lg = expression as LGExp;
                string column = lg.Column.ToString(this);

                // With Valueiscolumn set, Value is inserted as raw text instead of a parameter.
                if (lg.Valueiscolumn) {
                    return expression.Not ? string.Format("{0} >{1} {2} ", column, lg.Equal ? "=" : string.Empty, lg.Value)
                    : string.Format("{0} <{1} {2} ", column, lg.Equal ? "=" : string.Empty, lg.Value);

                }
                else {
                    return expression.Not ? string.Format("{0} >{1} @{2} ", column, lg.Equal ? "=" : string.Empty, lg.Paramname)
                    : string.Format("{0} <{1} @{2} ", column, lg.Equal ? "=" : string.Empty, lg.Paramname);
                }

            }
            else if (expression is LikeExp) {
                LikeExp like = expression as LikeExp;

                string bracket = "{0}";

                string str = like.Str;

                // Withoutspaces compares the column with spaces removed, for example
                // "Replace(name,' ','')  like @p". A null Str renders an is-null test instead of
                // LIKE.
                if (like.Withoutspaces && like.Str != null) {
                    bracket = "Replace({0},' ','')";
                    str = str.Replace(" ", "");
                }
                else
                    bracket = "{0}";

                return like.Str != null ? string.Format(bracket + " {1} like @{2}", Bracket(like.Column), expression.Not ? "not " : string.Empty, like.ParamName) : string.Format("{0} is {1} null", Bracket(like.Column), expression.Not ? "not " : string.Empty);
            }
            else if (expression is SubExp) {
                SubExp subExp = expression as SubExp;
                // Renders "(subquery)", followed by " as alias" when an alias is set.
                string query = string.Format("({0}){1}", subExp.SubQuery.ToString(this), string.IsNullOrEmpty(subExp.Alias) ? string.Empty : " as " + subExp.Alias);

                res = query;
            }
            
            return res;
        }

        public string ToString(SortList sortlist) {
            string res = "";

            // Items are joined with ", ", and trailing commas and spaces are trimmed. An empty
            // list gives "".
            foreach (Sort s in sortlist)
                res += s.ToString(this) + ", ";

            return res.TrimEnd(", ".ToCharArray());
        }

        public string ToString(Sort sort) {
            // With no property name, the numeric position is used as an ordinal ORDER BY column:
            // position 2, descending, gives "2 desc".
            string res = string.IsNullOrEmpty(sort.PropertyName) ? Bracket(sort.Postion.ToString()) : sort.PropertyName;
            res += sort.Order == Ellano.Data.Enums.SortOrder.ASC ? " asc" : " desc";

            return res;
        }
        #endregion
    }

}
