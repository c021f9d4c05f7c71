namespace AlleRo
{
	/// <summary>
	/// The kind of an entity object as the app's layers and the server exchange it. The server's
	/// VelrivikEntityObjectType holds the same names with the same values, so a cast between the two keeps the meaning.
	/// The layers name one kind in several ways (a container's DataType() is ObjectStandardContainer where bindings
	/// are looked up as Container; a user's is MtoOrganisationUnitUser where parents are looked up as User, OrganisationUnitUser or
	/// OrganisationUnitOwner; a group's is JalrotorOrganisationUnitGroup where they are looked up as OrganisationUnit or
	/// OrganisationUnitGroup): those names share one value.
	/// </summary>
	public enum MtoEntityObjectType
	{
		Normal = 0,
		Data = 1,
		Container = 2,
		ContainerItem = 3,
		ObjectStandardContainer = Container,
		ObjectFormularContainer = 5,
		ObjectDocumentContainer = 6,
		ObjectContainerField = ContainerItem,
		OrganisationUnitUser = 9,
		OrganisationUnitGroup = 10,
		OrganisationUnit = OrganisationUnitGroup,
		OrganisationUnitOwner = OrganisationUnitUser,
		User = OrganisationUnitUser,
		MtoOrganisationUnitUser = OrganisationUnitUser,
		JalrotorOrganisationUnitGroup = OrganisationUnitGroup,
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
