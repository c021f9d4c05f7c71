/*
 * Zero is the All member. One through Four equal their own numbers.
 */
namespace AlleRo {
	public enum PolicyCategorieCount {
		PolicyCategorieCountAll = 0,
		PolicyCategorieCountOne = 1,
		PolicyCategorieCountTwo = 2,
		PolicyCategorieCountThree = 3,
		PolicyCategorieCountFour = 4
	}

}
