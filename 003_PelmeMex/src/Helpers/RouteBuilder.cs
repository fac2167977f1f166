/*
 * Builds request URLs fluently: RouteTo and OnlyThat set the path, Filter and Extend add query
 * terms, and ToString or the implicit string conversion assembles the result. Each setter returns
 * the same instance, so a chain mutates one builder. RouteTo and OnlyThat overwrite their value,
 * while Filter and Extend accumulate. The output order is fixed as base, route, id, extend,
 * filter, whatever order the calls came in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelmeMex.Helpers
{
    class RouteBuilder
    {
        readonly string _base;
		string _route;
		string _id;

        List<FilterValue> _filters;
        List<string> _extends;

        public RouteBuilder(string baseUrl) {
            _base = baseUrl;
            _filters = new List<FilterValue>();
            _extends = new List<string>();
        }

        /// <summary>
        /// The relative URL is a format string: {0}, {1} take the inject values, and any literal
        /// brace must be doubled or string.Format throws.
        /// </summary>
        public RouteBuilder RouteTo(string relativeUrl, params object[] inject) {
            _route = string.Format(relativeUrl, inject);
            return this;
        }

        public RouteBuilder OnlyThat(string id) {
            _id = id;
            return this;
        }
        
        public RouteBuilder Filter(params FilterValue[] filters) {
            _filters.AddRange(filters);

            return this;
        }

        public RouteBuilder Extend(params string[] names) {
            _extends.AddRange(names);

            return this;
        }

        /// <summary>
        /// With base B, RouteTo("leases").OnlyThat("42").Extend("catalog","keys") yields
        /// B/leases/42?extend=catalog,keys; an empty route or id adds no slash.
        /// </summary>
        public override string ToString() {
            string uri = _base;

            if (!string.IsNullOrEmpty(_route))
                uri += "/" + _route;

            if (!string.IsNullOrEmpty(_id))
                uri += "/" + _id;


            bool questionPrinted = false;

            if (_extends.Count > 0)
            {
                if (questionPrinted)
                    uri += "&";
                else
                {
                    uri += "?";
                    questionPrinted = true;
                }

                // Blank names are dropped, but the extend key is still written even if every name
                // was blank.
                var extendsExpression = _extends.Where(e => !string.IsNullOrWhiteSpace(e))
                    .Select(e => e);

                var ext = string.Format("extend={0}", string.Join(",", extendsExpression));
                uri += ext;
            }

            if (_filters.Count > 0) {
                if (questionPrinted)
                    uri += "&";
                else {
                    uri += "?";
                    questionPrinted = true;
                }

                // Each filter renders as field(value,operator), e.g. channel("c1",equals); entries
                // with a blank Field are skipped.
                var filtersExpression = _filters.Where(f => !string.IsNullOrWhiteSpace(f.Field))
                    .Select(f => string.Format("{0}({1},{2})", f.Field, f.Value, FilterValue.OperatorToString(f.Operator)));

                var filters = string.Format("filter={0}", string.Join(",", filtersExpression));
                uri += filters;
            }

            return uri;
        }

        public static implicit operator string(RouteBuilder builder) {
            return builder.ToString();
        }

        public class FilterValue
        {
            public FilterValue(string field, string value, FilterOperator @operator)
            {
                this.Field = field;
                this.Value = value;
                this.Operator = @operator;
            }

            public string Field { get; }
            public string Value { get; }
            public FilterOperator Operator { get; }

            /// <summary>
            /// Lowercases the enum name, so Notequals gives notequals and Iregex gives iregex.
            /// </summary>
            protected internal static string OperatorToString(FilterOperator @operator) {
                return @operator.ToString().ToLower();
            }

            public enum FilterOperator { Equals, Greater, Less, Notequals, Regex, Iregex, In, Intervals }
        }
    }
}
