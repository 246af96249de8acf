/*
 * Runs a server request as a loading step, then switches to a chosen screen once a response
 * arrives. Go stores the request and target screen in static fields and clears any old result.
 * OnActivate queues the request with a callback that fills loadedData, and Update checks that
 * field each frame.
 */
using Priralin;
using UnityEngine;

public class GameScreen_Load : GameScreen
{
    public static DEObjectData loadedData;
    static DEServerRequest serverRequest;

    public static GameScreenId nextScreenId = GameScreenId.INVALID;

    public static void Go(GameScreenId nextScreenId, DEServerRequest serverRequest)
    {

        if (serverRequest == null)
        {
            DEDebug.LogError("invalid serverRequest!");
            return;
        }

        // Clearing the old result keeps Update from moving on early with a previous request's
        // response.
        GameScreen_Load.loadedData = null;
        GameScreen_Load.nextScreenId = nextScreenId;
        GameScreen_Load.serverRequest = serverRequest;


        // Without a splash screen, a transition screen is added only if none exists, so it is
        // never duplicated.
        if (Game.uiDrawCall.FindControl<UIControl_Container>("splashScreen") != null)
        {

            Game.ActivateScreen(GameScreenId.Load);

        }
        else if (Game.uiDrawCall.FindControl<UIControl_Container>("transitionScreen") == null)
        {

            Game.uiDrawCall.Add(UISystem.CreateControl<UIControl_DrawCall>("transitionScreen"));

        }


    }

    public override void OnActivate()
    {
        base.OnActivate();

        serverRequest.SetResponseCallback(ResponseCallback);

        Game.serverConnection.Enqueue(serverRequest);


    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    static void ResponseCallback(DEObjectData data)
    {
        // The callback only stores the data, and Update makes the screen change.
        loadedData = data;
    }

    public override void Update()
    {
        base.Update();

        if (loadedData != null)
        {

            if (Game.ActivateScreen(nextScreenId) == false)
            {
                Debug.LogError("Unable to activate next game screen.");
            }



        }
    }
}
