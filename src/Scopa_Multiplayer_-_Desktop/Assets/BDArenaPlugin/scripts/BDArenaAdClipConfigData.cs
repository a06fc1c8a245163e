/*
 * Plain settings holder for an ad clip's countdown label and click-through alert texts; unlike the
 * other data classes it has no JSON constructor.
 */
#pragma warning disable 0219

public class BDArenaAdClipConfigData
{
	public BDArenaAdClipConfigData() {}

	public string countdownText{ get; set; }
	public BDArenaAdvAdClipCountdownLabelPosition labelPosition{ get; set; }
	public string clickThruAlertTitle{ get; set; }
	public string clickThruAlertMessage{ get; set; }
	public string clickThruAlertCancelButtonTitle{ get; set; }
	public string clickThruAlertOpenButtonTitle{ get; set; }
}
