/*
 * Shows a small panel with the player's next objective from the last known home town. The panel
 * appears only after the blocking UI conditions have stayed clear for more than two seconds. If
 * there is no objective, a "smallPadding" control stands in for it, so IsVisible stays true and
 * Show is not retried every frame. The id of the last announced objective is saved in PlayerPrefs,
 * so the sound and scale effect play only when the objective changes. After two seconds on screen,
 * the exclamation tag pulses once.
 */
using Priralin;
using UnityEngine;


public class UIGroup_CurrentObjective : UIGroup
{
  private UIControl_Container currentPanel;
  private float visibleTimer = 0;
  private float waitBeforeShowingTimer = 0;

  public override void Shutdown()
  {
    if (currentPanel != null)
      currentPanel.RemoveFromTree();
  }

  public override bool ShouldBeVisible()
  {
    bool newCanShow = !(UIGroupState.popUpWindowOpen ||
                        UIGroupState.chatPanelOpen ||
                        UIGroupState.quickNotificationPopUpActive ||
                        !UIGroupState.allowObjectivesNotification ||
                        (Input_StructureMovement.GetMovingStructures().Count > 0 &&
                        Input_StructureMovement.buildSelectedStructure) ||
                        Input_StructureMovement.GetSelectedStructures().Count > 0);

    // base.Update calls this once per frame, so the timer adds up real seconds. Any blocking
    // condition sets it back to zero, and that condition must then stay clear for more than 2
    // seconds again.
    if (newCanShow)
    {
      waitBeforeShowingTimer += Time.deltaTime;
      return waitBeforeShowingTimer>2;
    }
    else
    {
      waitBeforeShowingTimer = 0;
      return false;
    }
  }

  public override bool IsVisible()
  {
    return currentPanel != null;
  }

  public override void Show()
  {
    base.Show();

    if (currentPanel != null)
    {
      DEDebug.LogError("already displaying");
      return;
    }

    var objective = Game.lastKnownHomeTown.objectives.GetNextObjective(Game.lastKnownHomeTown);
    if (objective != null)
    {
      currentPanel = UISystem.CreateControl<UIControl_Container>("currentObjective");
      currentPanel.FindControl<UIControl_Label>(true).text = UIText.Get("objective") + " " + objective.localizedDescription;

      // GetInt returns 0 for a missing key, so on first run any objective whose id is not 0 gets
      // announced.
      if (PlayerPrefs.GetInt("currentObjectiveId") != objective.id)
      {
        AudioManager.Play("ui_new_objective");
        currentPanel.AddHandler<UIHandler_QuickScale>();
        PlayerPrefs.SetInt("currentObjectiveId", objective.id);
      }
    }
    else
    {
      currentPanel = UISystem.CreateControl<UIControl_Container>("smallPadding");
    }

    

    Game.uiDrawCall.Add(currentPanel);

    visibleTimer = 0;
  }

  public override void Update()
  {
    base.Update();

    // Runs only until visibleTimer first reaches 2 seconds, so the exclamation tag is scaled once
    // per Show.
    if (currentPanel != null && visibleTimer < 2f)
    {
      visibleTimer += Time.deltaTime;
      if (visibleTimer >= 2f)
      {
        var exclamation = currentPanel.FindControl<UIControl_DrawCall>("tag_exclamation", true);
        if (exclamation != null)
          exclamation.AddHandler<UIHandler_QuickScale>();
      }
    }
  }

  public override void Hide()
  {
    if (currentPanel != null)
    {
      currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
      // Clearing the reference right away makes IsVisible false while the detached panel finishes
      // fading on its own, so a later Show can build a new panel.
      currentPanel = null;
    }

    base.Hide();
  }
}
