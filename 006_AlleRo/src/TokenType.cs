/*
 * Numbers 0 to 3 pair configure and reset with web client and addon.
 */
namespace AlleRo {
	public enum TokenType {
		WebClientConfigureFido2Token = 0,
		WebClientResetFido2Token = 1,
		AddonConfigureFido2Token = 2,
		AddonResetFido2Token = 3,
	}
}
