namespace UI.Cards.Element.Buttons
{
    /// <summary>
    /// Card action buttons: the value is the bit in the card's button masks and each name is a
    /// prefab under _Cards/_SubMenuButtons. The two mission prefabs must follow CardButton, and the
    /// last one is shown when a face has no other button; the reserved values keep the positions
    /// fixed.
    /// </summary>
    public enum ButtonType
    {
        Link = 0,
        Share,
        Reserved2,
        Reserved3,
        AddToFavorites = 4,
        DeleteFromFavorites = 5,
        Print,
        Scan,
        CardButton,
        MissionLocked,
        MissionUnlocked,
        ExpireDate,
        OfferCode,
        Reserved13,
        NoButtons,
        Total
    }
}
