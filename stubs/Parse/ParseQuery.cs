// Stand-in for Parse's ParseQuery<T>: constraints, order, skip and limit that really run against
// the users kept by the server stand-in. Each call returns a new query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse {
    public class ParseQuery<T> where T : ParseObject {
        readonly List<Func<Dictionary<string, object>, bool>> constraints;
        readonly List<KeyValuePair<string, bool>> order; // key, descending
        readonly int skip;
        readonly int limit;

        public ParseQuery() : this(new List<Func<Dictionary<string, object>, bool>>(), new List<KeyValuePair<string, bool>>(), 0, 100) { }

        ParseQuery(List<Func<Dictionary<string, object>, bool>> constraints, List<KeyValuePair<string, bool>> order, int skip, int limit) {
            this.constraints = constraints;
            this.order = order;
            this.skip = skip;
            this.limit = limit;
        }

        ParseQuery<T> Where(Func<Dictionary<string, object>, bool> test) {
            var list = new List<Func<Dictionary<string, object>, bool>>(constraints) { test };
            return new ParseQuery<T>(list, order, skip, limit);
        }

        public ParseQuery<T> WhereEqualTo(string key, object value) {
            return Where(u => ParseServer.Compare(ParseServer.Field(u, key), value) == 0);
        }

        // A user missing the field matches too.
        public ParseQuery<T> WhereNotEqualTo(string key, object value) {
            return Where(u => ParseServer.Compare(ParseServer.Field(u, key), value) != 0);
        }

        public ParseQuery<T> WhereGreaterThan(string key, object value) {
            return Where(u => ParseServer.Compare(ParseServer.Field(u, key), value) > 0);
        }

        public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) {
            return Where(u => ParseServer.Compare(ParseServer.Field(u, key), value) >= 0);
        }

        public ParseQuery<T> OrderByDescending(string key) {
            var list = new List<KeyValuePair<string, bool>> { new KeyValuePair<string, bool>(key, true) };
            return new ParseQuery<T>(constraints, list, skip, limit);
        }

        public ParseQuery<T> Skip(int count) {
            return new ParseQuery<T>(constraints, order, count, limit);
        }

        public ParseQuery<T> Limit(int count) {
            return new ParseQuery<T>(constraints, order, skip, count);
        }

        // Matches what this query matches or what any of the given queries match.
        public ParseQuery<T> Or(IEnumerable<ParseQuery<T>> queries) {
            var others = queries.ToList();
            var list = new List<Func<Dictionary<string, object>, bool>> { u => Matches(u) || others.Any(q => q.Matches(u)) };
            return new ParseQuery<T>(list, order, skip, limit);
        }

        // Like the real service, a negative skip is refused.
        public Task<IEnumerable<T>> FindAsync() {
            // The task is already finished when it is returned, whereas Parse runs the query on
            // its server; a thrown error still becomes a faulted task, as a failed Parse request
            // does.
            try {
                if (skip < 0)
                    throw new ParseException(ParseException.ErrorCode.InvalidQuery, "Invalid skip: " + skip);
                // Every query runs over the stored users whatever T is, whereas Parse queries the
                // objects of the query's own class.
                var found = Sorted(ParseServer.Users().Where(Matches)).Skip(skip).Take(limit);
                IEnumerable<T> result = found.Select(u => (T)(ParseObject)ParseUser.FromStored(u)).ToList();
                return Task.FromResult(result);
            } catch (Exception e) {
                return Task.FromException<IEnumerable<T>>(e);
            }
        }

        // Counts every match (skip and limit don't apply).
        public Task<int> CountAsync() {
            try {
                return Task.FromResult(ParseServer.Users().Count(Matches));
            } catch (Exception e) {
                return Task.FromException<int>(e);
            }
        }

        bool Matches(Dictionary<string, object> user) {
            foreach (var test in constraints) {
                if (!test(user))
                    return false;
            }
            return true;
        }

        IEnumerable<Dictionary<string, object>> Sorted(IEnumerable<Dictionary<string, object>> users) {
            var comparer = new ParseServer.ValueComparer();
            IOrderedEnumerable<Dictionary<string, object>> sorted = null;
            foreach (var o in order) {
                var key = o.Key;
                Func<Dictionary<string, object>, object> field = u => ParseServer.Field(u, key);
                if (sorted == null)
                    sorted = o.Value ? users.OrderByDescending(field, comparer) : users.OrderBy(field, comparer);
                else
                    sorted = o.Value ? sorted.ThenByDescending(field, comparer) : sorted.ThenBy(field, comparer);
            }
            return sorted ?? users;
        }
    }
}
