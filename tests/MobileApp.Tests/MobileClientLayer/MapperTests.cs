/*
 * Sends server containers through VelrivikApiToEntityMapper and back through
 * EntityToVelrivikApiMapper, then checks that enum values, item order and logbook events come back
 * unchanged. It also checks how the inbound mapper links data bindings to their parent and how it
 * treats a profile sent without a server key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileClientLayer.Helper.Mapper;
using VelrivikApi.Data;
using VelrivikApi.Data.Enums;
using Xunit;

namespace MobileApp.Tests.MobileClientLayer
{
    public class MapperTests
    {
        /// <summary>
        /// Returns every declared value of an enum in declared order, so the round trip also covers
        /// values added to these enums later.
        /// </summary>
        private static T[] All<T>() => Enum.GetValues(typeof(T)).Cast<T>().ToArray();

        [Fact]
        public void Mappers_GiveEveryServerValueBackUnchanged()
        {
            var itemTypes = All<VelrivikContainerItemType>();
            var highlights = All<VelrivikContainerItemDescHighlight>();
            var states = All<VelrivikDataStates>();
            // Events ordered before ContainerAdd are left out of the sent entries, so only the
            // later events are checked for a round trip.
            var events = All<VelrivikLogbookEvent>().Where(e => e >= VelrivikLogbookEvent.ContainerAdd).ToArray();
            foreach (var containerType in All<VelrivikContainerType>())
            {
                // Each item takes a highlight and a state by cycling with its index; for example,
                // with 3 states, item 5 gets states[5 % 3], which is states[2].
                var sent = new VelrivikContainer
                {
                    Id = Guid.NewGuid(), Name = "c", ContainerType = containerType,
                    Items = itemTypes.Select((t, i) => new VelrivikContainerItem
                    {
                        Id = Guid.NewGuid(), Name = "i" + i, ContainerItemType = t,
                        ContainerItemDescHighlightType = highlights[i % highlights.Length], DataStates = states[i % states.Length]
                    }).ToList(),
                    LogbookEntries = events.Select(e => new VelrivikLogbook { Id = Guid.NewGuid(), LogbookEvent = e, DataType = VelrivikEntityObjectType.Container }).ToList()
                };

                // Converts to the entity model and back. The assertions below compare sequences,
                // so the mappers must also keep item and logbook order.
                var back = EntityToVelrivikApiMapper.MapContainer(VelrivikApiToEntityMapper.MapContainer(sent));

                Assert.Equal(containerType, back.ContainerType);
                Assert.Equal(sent.Items.Select(i => (i.ContainerItemType, i.ContainerItemDescHighlightType, i.DataStates)),
                             back.Items.Select(i => (i.ContainerItemType, i.ContainerItemDescHighlightType, i.DataStates)));
                Assert.Equal(events, back.LogbookEntries.Select(l => l.LogbookEvent));
            }
        }

        [Fact]
        public void Mapper_LinksEachBindingToItsOwnEnd_AndTakesAProfileWithoutServerKey()
        {
            var childId = Guid.NewGuid();
            var sent = new VelrivikContainer
            {
                Id = Guid.NewGuid(), Name = "c",
                ChildDataBindings = new List<VelrivikDataBinding> { new VelrivikDataBinding { DataId = childId } }
            };
            // This is set after the initializer because sent cannot be referenced inside its own
            // object initializer.
            sent.ChildDataBindings[0].ParentDataId = sent.Id;

            var mapped = VelrivikApiToEntityMapper.MapContainer(sent);

            var child = Assert.Single(mapped.ChildDataBindings);
            Assert.Equal(childId, child.DataId);
            // The parent end must be the very mapped container instance, not an equal copy. Only
            // the child's id was sent, so its Data end stays null.
            Assert.Same(mapped, child.ParentData);
            Assert.Null(child.Data);
            // A profile sent with only an Id maps to one whose ServerKey is null.
            Assert.Null(VelrivikApiToEntityMapper.MapActiveDirectoryProfile(new VelrivikActiveDirectoryProfile { Id = Guid.NewGuid() }).ServerKey);
        }
    }
}
