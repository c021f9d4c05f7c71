using System.Globalization;
using System.Linq;
using AppUtils.Exceptions;
using MobileApp.Tests.OfflineAccessDataLayer;
using MobileApp.Utils.Converter;
using MobileApp.Utils.Exception;
using OfflineAccessDataLayer.Database.MtoEntity;
using Xunit;
using static MobileApp.Tests.OfflineAccessDataLayer.ContainerTests;

namespace MobileApp.Tests.App
{
    /// <summary>The texts the app shows for the rules the offline store checks on a container's items.</summary>
    public class ExceptionTextTests
    {
        [Fact]
        public void BrokenItemRules_ShowTheRulesTexts_UnderTheFieldAndInTheSaveMessage()
        {
            using var db = new OfflineDb();
            // Each item breaks one rule: empty though mandatory, shorter than MinLength 4, '!'
            // outside AllowedChars, and no '@' for the regex.
            var user = Item("User", MtoContainerItemType.ContainerItemText, "");
            user.Mandatory = true;
            var pin = Item("PIN", MtoContainerItemType.ContainerItemText, "12");
            pin.MinLength = 4;
            var room = Item("Room", MtoContainerItemType.ContainerItemText, "R4!");
            room.AllowedChars = "R0123456789";
            var mail = Item("Mail", MtoContainerItemType.ContainerItemText, "anna");
            mail.Regex = "^.+@.+$";

            // Adding the container fails with all four broken rules at once, in item order.
            var error = Assert.Throws<MtoExceptionPlausibility>(() => db.Containers.AddMtoContainer(NewContainer("Server room", user, pin, room, mail), db.Sales.Id));

            var texts = new[] { "must not be empty.", "is too short.", "contains characters that are not allowed.", "does not have the expected format." };
            var converter = new PlausibilityExceptionItemToStringConverter();
            // Under the field only the rule's text is shown, without the field's name.
            Assert.Equal(texts, error.PlausibilityFields.Select(f => converter.Convert(f, typeof(string), null, CultureInfo.InvariantCulture)));
            // The header ends with '\n', while each field line starts with Environment.NewLine.
            Assert.Equal("Please check the following fields:\n" + string.Concat(new[] { "User", "PIN", "Room", "Mail" }.Select((name, i) =>
                System.Environment.NewLine + "- Field '" + name + "' " + texts[i])), ExceptionHelper.GetExceptionText(error));
        }
    }
}
