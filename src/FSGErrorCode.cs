/*
 * Lists the login and Facebook-link failures, with the player-facing text in Description
 * attributes that EnumHelpers.Description returns. The ints follow declaration order, 0 to 6, so
 * inserting a member renumbers the ones after it.
 */
using System.ComponentModel;

/// <summary>
/// Login and account-link failures; the descriptions are shown to the player.
/// </summary>
public enum FSGErrorCode
{
    [Description("No internet connection.")]
    IRV_NoInternet,
    [Description("Could not log in to Facebook.")]
    FB_FailedLogin,
    [Description("Could not get your Facebook details.")]
    FB_FailedGettingFBData,
    [Description("You are not logged in to Facebook.")]
    FB_FailedGettingFacebookNameNotLoggedIn,
    [Description("Could not load your Facebook profile picture.")]
    FB_ProfilePictureFailed,
    [Description("This Facebook account is already linked to another player.")]
    PF_FBAccountAlreadyClaimed,
    [Description("Could not link your Facebook account.")]
    PF_LinkFailed
}
