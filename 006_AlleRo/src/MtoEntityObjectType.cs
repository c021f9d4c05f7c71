namespace AlleRo
{
	/// <summary>
	/// The kind of an entity object as the app's layers and the server exchange it. The server's
	/// VelrivikEntityObjectType holds the same names with the same values, so a cast between the two keeps the meaning.
	/// </summary>
	public enum MtoEntityObjectType
	{
		Normal = 0,
		Data = 1,
		Container = 2,
		ContainerItem = 3,
		ObjectStandardContainer = 4,
		ObjectFormularContainer = 5,
		ObjectDocumentContainer = 6,
		ObjectContainerField = 7,
		OrganisationUnit = 8,
		OrganisationUnitUser = 9,
		OrganisationUnitGroup = 10,
		OrganisationUnitOwner = 11,
		User = 12,
		MtoOrganisationUnitUser = 13,
		JalrotorOrganisationUnitGroup = 14,
		Tag = 15,
		Seal = 16,
		SealTemplate = 17,
		SystemTask = 18,
		MtoPasswordReset = 19,
		MtoPolicy = 20,
		MtoReportQueryConfig = 21,
		DiscoveredContainer = 22
	}
}
