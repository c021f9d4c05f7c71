/*
 * Gives each kind of entity object a fixed number from 0 to 25. The values are written out, so
 * reordering or inserting members leaves every existing number unchanged.
 */
using Newtonsoft.Json;

namespace AlleRo {
	public enum JalrotorEntityObjectType
	{
		/// <summary>
		/// Zero is also default(JalrotorEntityObjectType), so an unset field of this type reads as
		/// unknown.
		/// </summary>
		EntityObjectTypeUnknown = 0,
		EntityObjectTypePassword = 1,
		EntityObjectTypeFormular = 2,
		EntityObjectTypeDocument = 3,
		EntityObjectTypeRole = 4,
		EntityObjectTypeUser = 5,
		EntityObjectTypeGroup = 6,
		EntityObjectTypeSeal = 7,
		EntityObjectTriggerAlert = 8,
		EntityObjectLogbookEntry = 9,
		EntityObjectTypeContainerItem = 10,
		EntityObjectTypeActiveDirectoryProfile = 11,
		EntityObjectTypeSystemTask = 12,
		EntityObjectTypeApplication = 13,
		EntityObjectTypeMultiFactorAuthenticator = 14,
		EntityObjectTypeTag = 15,
		EntityObjectTypePolicy = 16,
		EntityObjectTypeReportQueryConfig = 17,
		EntityObjectServerKey = 18,
		EntityObjectPasswordReset = 19,
		EntityObjectTypeTemplateGroup = 20,
		EntityObjectTypeSealTemplate = 21,
		EntityObjectTypeDiscoveredContainer = 22,
		EntityObjectTypeDiscoveredContainerItem = 23,
		EntityObjectTypeDataImage = 24,
		/// <summary>
		/// Highest value. The list runs from 0 to 25 with no gaps or repeats.
		/// </summary>
		EntityObjectTypeCloudDirectoryProfile = 25
	}
}
