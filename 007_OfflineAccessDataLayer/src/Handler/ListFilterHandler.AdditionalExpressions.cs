using LinqKit;
using OfflineAccessDataLayer.Database.DataAccess;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.JalrotorEntity;

namespace OfflineAccessDataLayer.Handler
{
    public static partial class ListFilterHandler
    {
        /// <summary>
        /// Gibt die Liste der gefilterten OrganisationUnitTypen zurück. Wenn Filter null ist oder die Gruppen null ist wird null zurück gegeben.
        /// </summary>
        /// <param name="filter">Filter welche befüllt werden muss</param>
        /// <returns>Liste der gefilterten OrganisationUnitTypen oder null wenn keine passenden Gruppen vorhanden sind</returns>
        public static List<FilterOrganisationUnitType> GetFilterOrganistionTypes(ListFilter filter)
        {
            // A missing filter or missing group list yields null rather than an empty list, so
            // callers must tell "no filtering" apart from "nothing matches".
            if (filter?.FilterGroups == null)
            {
                return null;
            }

            List<ListFilterGroupOrganisationUnitType> listFilterGroupOrganisationUnitTypes = filter.FilterGroups.OfType<ListFilterGroupOrganisationUnitType>().ToList();

            // Null is also returned when groups exist but none concerns organisation unit types.
            if (!listFilterGroupOrganisationUnitTypes.Any())
            {
                return null;
            }

            // Starts as always-true so that And-combining any number of groups keeps the result
            // correct when a group adds no condition.
            Expression<Func<FilterOrganisationUnitType, bool>> expression = x => true;

            //Create Expression for all Groups
            foreach (ListFilterGroupOrganisationUnitType group in listFilterGroupOrganisationUnitTypes)
            {
                // Only filters with FilterActive true are required and filters with FilterActive
                // null are excluded; filters with FilterActive false take no part in the group
                // predicate.
                Expression<Func<FilterOrganisationUnitType, bool>> predicateGroup = FillPredicateGroupFromList<FilterOrganisationUnitType, ListFilterGroupOrganisationUnitType, ListFilterObjectOrganisationUnitType>(group, group.TypeFilters.Where(x => x.FilterActive == true).ToList(), group.TypeFilters.Where(x => x.FilterActive == null).ToList(),
                    filterObj => (x => x == filterObj.OrganisationUnitType)
                 );

                // Groups are combined with And, so a type must satisfy every group; Expand inlines
                // nested expressions so the compiled delegate contains no unexpanded invocations.
                expression = expression.And(predicateGroup.Expand());
            }

            // The filter runs over every defined FilterOrganisationUnitType value in memory, so
            // the result lists the enum members that satisfy all groups rather than records from
            // the database.
            return ((FilterOrganisationUnitType[])Enum.GetValues(typeof(FilterOrganisationUnitType))).Where(expression.Compile()).ToList();
        }

        /// <summary>
        /// Füllt den Prädikat nach Zeit um abgelaufene Inhalte zu filtern
        /// </summary>
        /// <typeparam name="T">Zieltyp auf welchen das Prädikat zugreifen muss</typeparam>
        /// <param name="filter">Der zu nutzende Filter</param>
        /// <param name="repository">Die Datenbank</param>
        /// <param name="expression">Das Prädikat</param>
        public static void FillValidStateExpression<T>(ListFilter filter, Repository repository, ref Expression<Func<T, bool>> expression) where T : MtoData
        {
            //Wenn keine Gruppen Filter gesetzt sind keine Bearbeitung durchführen
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            List<ListFilterGroupValidState> listFilterGroupValidState = filter.FilterGroups.OfType<ListFilterGroupValidState>().ToList();

            //Wenn alle Abgelaufen Filter auf False sind brechen wir ab
            if (listFilterGroupValidState.All(g => g.ValidStateFilters.All(f => f.FilterActive == false)))
            {
                return;
            }

            // The reminder cut-off is computed once, before the groups, so all groups compare
            // against the same instant.
            DateTime? expireSoonDate = DateTime.UtcNow.AddHours(repository.Sync.ExpireReminder);
            //Filtere den Expression und alle Gruppen
            foreach (ListFilterGroupValidState group in listFilterGroupValidState)
            {
                //Füllt den Prädikat für diese Gruppe
                Expression<Func<T, bool>> predicateGroup = FillPredicateGroupFromList<T, ListFilterGroupValidState, ListFilterObjectValidState>(group, group.ValidStateFilters.Where(x => x.FilterActive == true).ToList(), group.ValidStateFilters.Where(x => x.FilterActive == null).ToList(),
                    validState => (x =>
                        x.ValidityPeriod == ValidityPeriodEnum.Valid && (x.ValidTimeStampUtc == null || x.ValidTimeStampUtc > DateTime.UtcNow) ||
                        validState.UseReminderTime && x.ValidityPeriod == ValidityPeriodEnum.Valid && (x.ValidTimeStampUtc == null || x.ValidTimeStampUtc < expireSoonDate) ||
                        x.ValidityPeriod == ValidityPeriodEnum.Archive
                    )
                );
                // Each group narrows the caller's expression with And; the caller's initial
                // expression is kept and extended through ref.
                expression = expression.And(predicateGroup.Expand());
            }
        }

        /// <summary>
        /// Gibt einen Prädikat zurück welcher für die Benutzersuche genutzt werden können.
        /// </summary>
        /// <param name="filter">Filter welche die Gruppen enthält</param>
        /// <param name="legitimateId">legitimateId des zu suchenden Benutzers</param>
        /// <returns>Prädikat welcher den Filtereinstellungen entspricht</returns>
        public static Expression<Func<MtoOrganisationUnitUser, bool>> GetAdditionalExpressionForUser(ListFilter filter, Guid legitimateId)
        {
            Expression<Func<MtoOrganisationUnitUser, bool>> expression = x => true;

            FillAdditionalExpressionForUser(filter, ref expression, legitimateId);
            return expression;
        }

        /// <summary>
        /// Füllt einen Prädikat welcher für die Benutzersuche genutzt werden können.
        /// </summary>
        /// <param name="filter">Filter welche die Gruppen enthält</param>
        /// <param name="expression">Prädikat welcher befüllt wird</param>
        /// <param name="legitimateId">legitimateId des zu suchenden Benutzers</param>
        public static void FillAdditionalExpressionForUser(ListFilter filter, ref Expression<Func<MtoOrganisationUnitUser, bool>> expression, Guid legitimateId)
        {
            FillGroupContentExpressionForUser(filter, ref expression, legitimateId);
        }
        /// <summary>
        /// Füllt den Groupcontent Prädikat. In diesem Prädikat wird nach dem Namen/Marker/etc gesucht.
        /// </summary>
        /// <param name="filter">Filter welche die Gruppen enthält</param>
        /// <param name="expression">Prädikat welcher befüllt wird</param>
        /// <param name="legitimateId">Legitimate Id des zu suchenden Container.</param>
        public static void FillGroupContentExpressionForUser(ListFilter filter, ref Expression<Func<MtoOrganisationUnitUser, bool>> expression, Guid legitimateId)
        {
            FillGroupContentExpression<MtoOrganisationUnitUser>(filter, ref expression, legitimateId, (i => ContentSearchExpressionForUser(i.Search, i.ExactSearch)));
        }

        public static Expression<Func<MtoOrganisationUnitUser, bool>> ContentSearchExpressionForUser(string search, bool exactSearch)
        {
            // The null-conditional keeps a null search from throwing here; the non-exact branch
            // compares against the lowered text.
            string lowerSearch = search?.ToLower();

            if (exactSearch)
            {
                return d => d.UserName == search || d.FirstName == search || d.LastName == search || d.ActiveDirectoryDomain == search;
            }
            else
            {
                // No null checks on the fields, so this is meant for a provider that tolerates
                // null columns in Contains, such as a translated SQL query.
                return d => d.UserName.ToLower().Contains(lowerSearch) || d.FirstName.ToLower().Contains(lowerSearch) || d.LastName.ToLower().Contains(lowerSearch) || d.ActiveDirectoryDomain.ToLower().Contains(lowerSearch);
            }
        }

        #region GetDataFilter For Group
        public static Expression<Func<JalrotorOrganisationUnitGroup, bool>> GetAdditionalExpressionForGroup(ListFilter filter, Guid legitimateId)
        {
            Expression<Func<JalrotorOrganisationUnitGroup, bool>> expression = x => true;

            FillAdditionalExpressionForGroup(filter, ref expression, legitimateId);
            return expression;
        }

        public static void FillAdditionalExpressionForGroup(ListFilter filter, ref Expression<Func<JalrotorOrganisationUnitGroup, bool>> expression, Guid legitimateId)
        {
            FillGroupContentExpressionForGroup(filter, ref expression, legitimateId);
        }
        /// <summary>
        /// Füllt den Groupcontent Prädikat. In diesem Prädikat wird nach dem Namen/Marker/etc gesucht.
        /// </summary>
        /// <param name="filter">Filter welche die Gruppen enthält</param>
        /// <param name="expression">Prädikat welcher befüllt wird</param>
        /// <param name="legitimateId">Legitimate Id des zu suchenden Container.</param>
        public static void FillGroupContentExpressionForGroup(ListFilter filter, ref Expression<Func<JalrotorOrganisationUnitGroup, bool>> expression, Guid legitimateId)
        {
            FillGroupContentExpression<JalrotorOrganisationUnitGroup>(filter, ref expression, legitimateId, (i => ContentSearchExpressionForGroup(i.Search, i.ExactSearch)));
        }

        public static Expression<Func<JalrotorOrganisationUnitGroup, bool>> ContentSearchExpressionForGroup(string search, bool exactSearch)
        {
            string lowerSearch = search?.ToLower();

            if (exactSearch)
            {
                return d => d.GroupName == search || d.ActiveDirectoryDomain == search;
            }
            else
            {
                // Null checks guard each field so the predicate also evaluates in memory without
                // throwing.
                return d => (d.GroupName != null && d.GroupName.ToLower().Contains(lowerSearch)) || (d.ActiveDirectoryDomain != null && d.ActiveDirectoryDomain.ToLower().Contains(lowerSearch));
            }
        }
        #endregion
        #region GetDataFilter For Container

        /// <summary>
        /// Gibt einen Grupped Container Prädikat welcher befüllt ist mit den Sucheinstellungen
        /// </summary>
        /// <param name="search">Die Suche nach welcher Gesucht wird</param>
        /// <param name="exactSearch">true für exaktes Suchen. Dies schließt eine Teilsuche aus</param>
        /// <param name="field">Wenn alle Felder geprüft werden sollen muss es null oder leer sein. Sonst wird auf das Feld herunter gefiltert</param>
        /// <param name="legitimateId">Die Legitimate Id welche für den Benutzer hinterlegt ist</param>
        /// <param name="containerType">Filter für den Containertyp</param>
        public static Expression<Func<MtoContainer, bool>> ContainerContentSearchExpression(string search, bool exactSearch, string field, Guid legitimateId, MtoContainerType containerType)
        {
            Expression<Func<MtoContainer, bool>> expression = x => true;

            // Unlike the user and group searches, search must not be null here, since ToLower is
            // called directly.
            string lowerSearch = search.ToLower();

            //Konvertiere Feld
            if (field?.Contains("|") ?? false)
            {
                string[] vs = field.Split('|');

                Guid? id;
                // Guid parsing failures are swallowed on purpose so that a non-Guid prefix simply
                // counts as part of the field name.
                try
                {
                    id = new Guid(vs[0]);
                }
                catch
                {
                    id = null;
                }

                if (id != null)
                {
                    field = String.Join("|", vs.Skip(1));
                }
                else
                {
                    field = String.Join("|", vs);
                }
            }
            if (containerType == MtoContainerType.Container)
            {
                if (exactSearch)
                {
                    // Only active items are searched, and password and password memo items are
                    // always excluded, so secret values never match a search.
                    expression = d => d.Items.Any(i => i.Value == search && (String.IsNullOrEmpty(field) || i.Name == field) &&
                         i.DataStates == DataStates.StateActive && i.ContainerItemType != MtoContainerItemType.ContainerItemPassword && i.ContainerItemType != MtoContainerItemType.ContainerItemPasswordMemo);
                }
                else
                {
                    // Non-exact search also matches the memo, integer and decimal values by their
                    // text form, lower-cased for case-insensitive matching.
                    expression = d => d.Items.Any(i => ((i.Value != null && i.Value.ToLower().Contains(lowerSearch)) ||
                         (i.ValueMemo != null && i.ValueMemo.ToLower().Contains(lowerSearch)) ||
                         (i.ValueInt != null && i.ValueInt.ToString().ToLower().Contains(lowerSearch)) ||
                         (i.ValueDecimal != null && i.ValueDecimal.ToString().ToLower().Contains(lowerSearch))) && (String.IsNullOrEmpty(field) || i.Name == field) &&
                          i.DataStates == DataStates.StateActive && i.ContainerItemType != MtoContainerItemType.ContainerItemPassword && i.ContainerItemType != MtoContainerItemType.ContainerItemPasswordMemo);
                }
            }
            else
            {
                // Any container type other than Container is matched on its name only, not on its
                // items.
                if (exactSearch)
                {
                    expression = d => d.Name == search;
                }
                else
                {
                    expression = d => d.Name.ToLower().Contains(lowerSearch);
                }
            }
            return expression;
        }

        /// <summary>
        /// Gibt den Prädikat vom Typ MtoContainer welcher den Benutzereingaben entspricht
        /// </summary>
        /// <param name="filter">Die Filtereinstellungen</param>
        /// <param name="legitimateId">Die Legitimate Id des Benutzers</param>
        /// <returns>Prädikat welcher den Benutzereingaben entspricht</returns>
        public static Expression<Func<MtoContainer, bool>> GetContainerClientExpression(ContainerListFilter filter, Guid legitimateId)
        {

            // Starts as null rather than always-true, so the result depends on how
            // FillGroupContentExpression treats a null starting expression.
            Expression<Func<MtoContainer, bool>> expression = null;
            FillContainerGroupContentExpression(filter, ref expression, legitimateId);

            return expression;
        }

        public static void FillContainerGroupContentExpression(ContainerListFilter filter,  ref Expression<Func<MtoContainer, bool>> expression, Guid legitimateId)
        {
            FillGroupContentExpression(filter, ref expression, legitimateId, i => ContainerContentSearchExpression(i.Search, i.ExactSearch, i.ExtendedSearch, legitimateId, filter.ContainerType));
        }

        /// <summary>
        /// Gibt den Prädikat vom Typ MtoContainer welcher den Benutzereingaben entspricht
        /// </summary>
        /// <param name="filter">Die Filtereinstellungen</param>
        /// <param name="legitimateId">Die Legitimate Id des Benutzers</param>
        /// <returns>Prädikat welcher den Benutzereingaben entspricht</returns>
        public static Expression<Func<MtoContainer, bool>> GetAdditionalExpressionForContainer(ContainerListFilter filter, Guid legitimateId)
        {
            Expression<Func<MtoContainer, bool>> expression = x => true;
            FillAdditionalExpressionForContainer(filter, ref expression, legitimateId);
            return expression;
        }


        public static void FillAdditionalExpressionForContainer(ContainerListFilter filter, ref Expression<Func<MtoContainer, bool>> expression, Guid legitimateId)
        {
            // The container type restriction is always applied first, before the form and
            // credential check groups narrow the result further.
            expression = expression.And(x => x.ContainerType == filter.ContainerType);
            FillContainerGroupFormExpression(filter, ref expression);
            FillContainerGroupCredentialCheckResult(filter, ref expression);
        }

        /// <summary>
        /// Gibt den Prädikat vom Typ MtoContainer welcher den Benutzereingaben entspricht, für das Feld Form
        /// </summary>
        /// <param name="filter">Die Filtereinstellungen</param>
        /// <param name="expression">Der Prädikat welcher befüllt wird</param>
        public static void FillContainerGroupFormExpression<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoContainer
        {
            if (filter?.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }

            // Groups whose form filters are all explicitly false are skipped entirely and add no
            // condition.
            List<ListFilterGroupForm> listFilterGroupForms = filter.FilterGroups.OfType<ListFilterGroupForm>().Where(g => g.FormFilters.Any(f => f.FilterActive == true || f.FilterActive == null)).ToList();
            foreach (ListFilterGroupForm group in listFilterGroupForms)
            {
                // The default expression of an And-linked builder is true and of an Or-linked one
                // false, so combining active forms starts from the neutral value.
                Expression<Func<T, bool>> predicateForm = PredicateBuilder.New<T>(group.AndLinkedGroup).DefaultExpression;

                List<Guid> active = group.FormFilters.Where(x => x.FilterActive == true).Select(x => x.Form.Id).ToList();
                List<Guid> inactive = group.FormFilters.Where(x => x.FilterActive == null).Select(x => x.Form.Id).ToList();

                if (group.AndLinkedGroup)
                {
                    active.ForEach(value => predicateForm = predicateForm.And(x => x.BaseContainerId == value));
                    inactive.ForEach(value => predicateForm = predicateForm.And(x => x.BaseContainerId != value));
                }
                else
                {
                    // In an Or-linked group any active form may match, but inactive forms are
                    // still excluded with And regardless of the link type.
                    active.ForEach(value => predicateForm = predicateForm.Or(x => x.BaseContainerId == value));
                    inactive.ForEach(value => predicateForm = predicateForm.And(x => x.BaseContainerId != value));
                }

                expression = expression.And(predicateForm.Expand());
            }
        }

        /// <summary>
        /// Gibt den Prädikat vom Typ MtoContainer welcher den Benutzereingaben entspricht, für das Feld MtoCredentialCheckResult
        /// </summary>
        /// <param name="filter">Die Filtereinstellungen</param>
        /// <param name="expression">Der Prädikat welcher befüllt wird</param>
        public static void FillContainerGroupCredentialCheckResult<T>(ListFilter filter, ref Expression<Func<T, bool>> expression) where T : MtoContainer
        {
            // Unlike the form filter, a null filter is not tolerated here and throws.
            if (filter.FilterGroups == null || filter.FilterGroups.Count == 0)
            {
                return;
            }
            if (!typeof(MtoContainer).IsAssignableFrom(typeof(T)))
            {
                return;
            }

            foreach (ListFilterGroupCredentialCheckResult group in filter.FilterGroups.OfType<ListFilterGroupCredentialCheckResult>())
            {
                Expression<Func<T, bool>> predicateGroup = FillPredicateGroupFromList<T, ListFilterGroupCredentialCheckResult, ListFilterObjectCredentialCheckResult>(group, group.CredentialCheckResults.Where(x => x.FilterActive == true).ToList(), group.CredentialCheckResults.Where(x => x.FilterActive == null).ToList(), filterObj =>
                    (x => ((MtoContainerCredential)(object)x).MtoCredentialCheckResult.HasFlag(filterObj.CredentialCheckResult))
                );
                expression = expression.And(predicateGroup.Expand());
            }
        }

        #endregion
    }
}
