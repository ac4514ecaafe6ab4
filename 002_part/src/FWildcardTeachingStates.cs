/// <summary>
/// The steps of the wildcard lesson in play (FPageGame.TeachingWildcardState): the consumable
/// panel opened, its use button, the panel closed again.
/// </summary>
public enum FWildcardTeachingStates { None, WildcardPanelStartedOpen, WildcardPanelOpen, WildcardUseButton, WildcardPanelClosed };
