/*
 * Builds an in-game menu of UI Toolkit buttons under the UIDocument root on this GameObject, then
 * shows or hides it on request. Setup must run once before SetMenuState, because it creates the
 * container that SetMenuState toggles, and the container starts hidden. Each button forwards to
 * PiperMain.p or quits the application. SetMenuState passes the same open flag to the scene's
 * FirstPersonController.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class MainMenu : MonoBehaviour
{
    VisualElement uiRoot;

    public StyleSheet styleSheet;

    bool menuOpen = false;
    VisualElement container;

    public void Setup()
    {
        // This needs a UIDocument component on the same GameObject.
        var uiRoot = GetComponent<UIDocument>().rootVisualElement;
        this.uiRoot = uiRoot;

        this.uiRoot.styleSheets.Add(styleSheet);

        container = new VisualElement();

        uiRoot.Add(container);
        container.AddToClassList("menu");

        var btnNewGame = new Button();
        btnNewGame.name = "newGame";
        btnNewGame.text = "New Game";
        btnNewGame.RegisterCallback<MouseUpEvent>(evt =>
        {
            PiperMain.p.goToNewGame("LoadingScene", null);
        });
        container.Add(btnNewGame);

        var btnDemoScene = new Button();
        btnDemoScene.name = "demoScene";
        btnDemoScene.text = "Demo Scene";
        btnDemoScene.RegisterCallback<MouseUpEvent>(evt =>
        {
            PiperMain.p.goToNewGame("AnimationTestScene", new string[] { });
        });
        container.Add(btnDemoScene);

        var btnLoadUi = new Button();
        btnLoadUi.name = "load";
        btnLoadUi.text = "Load Game";
        btnLoadUi.RegisterCallback<MouseUpEvent>(evt =>
        {
            PiperMain.p.goToLoadGame();
        });
        container.Add(btnLoadUi);

        var ipUi = new TextField();
        ipUi.name = "ip";
        // The field is prefilled from the saved settings. The Join callback reads ipUi.value at
        // click time, so whatever the player typed into the field is what gets passed.
        ipUi.value = PiperMain.p.settings.lastServerAddress;
        var btnJoin = new Button();
        btnJoin.name = "join";
        btnJoin.text = "Join Game";
        btnJoin.RegisterCallback<MouseUpEvent>(evt =>
        {
            PiperMain.p.goToJoinGame(ipUi.value);
        });
        VisualElement joinRow = new VisualElement();
        joinRow.AddToClassList("menu-join-row");
        joinRow.Add(btnJoin);
        joinRow.Add(ipUi);
        container.Add(joinRow);

        var btnQuit = new Button();
        btnQuit.text = "Quit";
        btnQuit.name = "quit";
        btnQuit.RegisterCallback<MouseUpEvent>(evt =>
        {
            Application.Quit();
        });
        container.Add(btnQuit);

        container.style.display = DisplayStyle.None;
    }

    public void doUpdate()
    {
    }

    public void SetMenuState(bool state)
    {
        menuOpen = state;
        // Flex shows the container, and None removes it from layout entirely.
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        // This expects a FirstPersonController in the scene. The search runs on every call.
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }
}
