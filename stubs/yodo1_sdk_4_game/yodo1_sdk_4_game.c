/* Stand-in of the publisher's native game SDK (yodo1_sdk_4_game), which is not to be had here:
   only the call the scripts make. On a device it says whether the game may play its own music,
   which it may unless the player's own music is playing; the host plays none. */
int Yodo14GameBasic_IsMusicAvailable(void)
{
	return 1;
}
