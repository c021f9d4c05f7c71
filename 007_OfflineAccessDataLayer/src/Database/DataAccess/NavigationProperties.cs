/*
 * Collects expressions that select related data of an entity type T, kept apart as
 * single-reference selectors and collection selectors, plus a flag that asks for filtered
 * includes. The static factories create an instance with both lists ready, and the chained calls
 * then add to it.
 */
using OfflineAccessDataLayer.Database.MtoEntity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace OfflineAccessDataLayer.Database.DataAccess {
    public class NavigationProperties<T> {
        public List<Expression<Func<T, IEnumerable<object>>>> ListIncludes;
        public List<Expression<Func<T, object>>> PropertyIncludes;
        public bool IncludeFilter;

        /// <summary>
        /// The lists stay null here, so an instance built this way needs them assigned, as New and
        /// With do, before And is called.
        /// </summary>
        protected internal NavigationProperties() {
        }

        /// <summary>
        /// Each And appends to its list and returns this same instance, so calls chain and their
        /// order is kept.
        /// </summary>
        public NavigationProperties<T> And(Expression<Func<T, IEnumerable<object>>> listInclude) {
            ListIncludes.Add(listInclude);
            return this;
        }

        public NavigationProperties<T> And(Expression<Func<T, object>> propInclude) {
            PropertyIncludes.Add(propInclude);
            return this;
        }

        public NavigationProperties<T> UseIncludeFilter() {
            IncludeFilter = true;
            return this;
        }

        /// <summary>
        /// The copy gets new lists holding the same expression objects, so later appends to either
        /// instance leave the other unchanged.
        /// </summary>
        public NavigationProperties<T> Copy() {
            var properties = new NavigationProperties<T>() {
                PropertyIncludes = new List<Expression<Func<T, object>>>(PropertyIncludes),
                ListIncludes = new List<Expression<Func<T, IEnumerable<object>>>>(ListIncludes)
            };
            return properties;
        }

        public static NavigationProperties<T> New() {
            return new NavigationProperties<T> {
                PropertyIncludes = new List<Expression<Func<T, object>>>(),
                ListIncludes = new List<Expression<Func<T, IEnumerable<object>>>>()
            };
        }

        public static NavigationProperties<T> With(Expression<Func<T, IEnumerable<object>>> listInclude) {
            return new NavigationProperties<T> {
                PropertyIncludes = new List<Expression<Func<T, object>>>(),
                ListIncludes = new List<Expression<Func<T, IEnumerable<object>>>> { listInclude },
            };
        }

        public static NavigationProperties<T> With(Expression<Func<T, object>> propInclude) {
            return new NavigationProperties<T> {
                PropertyIncludes = new List<Expression<Func<T, object>>> { propInclude },
                ListIncludes = new List<Expression<Func<T, IEnumerable<object>>>>()
            };
        }
    }
}
