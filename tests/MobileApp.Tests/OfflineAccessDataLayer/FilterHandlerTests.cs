/*
 * Checks that ListFilterHandler.FillTriggerReadExpression narrows an alert predicate by read
 * state. The changed expression is compiled and tried on one read alert and one unread alert.
 */
using System;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Filter;
using OfflineAccessDataLayer.Handler;
using Xunit;

namespace MobileApp.Tests.OfflineAccessDataLayer
{
    public class FilterHandlerTests
    {
        [Theory]
        [InlineData(ListFilterObjectTriggerReadType.ListFilterObjectTriggerReadTypeRead, true, true)]
        [InlineData(ListFilterObjectTriggerReadType.ListFilterObjectTriggerReadTypeRead, null, false)]
        public void TriggerReadFilter_MatchesTheChosenReadState(ListFilterObjectTriggerReadType readType, bool? filterActive, bool readAlertMatches)
        {
            // Starts from an always-true predicate, so any narrowing comes from the filter.
            Expression<Func<MtoNotifyTriggerAlert, bool>> expression = a => true;
            var filter = new ListFilter { FilterGroups = { new ListFilterGroupTriggerRead { TriggerRead = { new ListFilterObjectTriggerRead { ReadType = readType, FilterActive = filterActive } } } } };

            ListFilterHandler.FillTriggerReadExpression(filter, ref expression);

            var matches = expression.Compile();
            Assert.Equal(readAlertMatches, matches(new MtoNotifyTriggerAlert { Read = true }));
            Assert.Equal(!readAlertMatches, matches(new MtoNotifyTriggerAlert { Read = false }));
        }
    }
}
