/*
 * Builds the pause menu, which Escape toggles. It offers unstuck, save and load, hosting controls
 * and two quit buttons, plus a label for the current network mode. Setup must run once before
 * doUpdate, because doUpdate finds buttons by the names Setup gives them. While the menu is open,
 * doUpdate asks the game every frame whether it is singleplayer, hosting or a client. It then
 * shows or hides the buttons and sets the status text to match.
 */
using UnityEngine;
using UnityEngine.UIElements;


public class EscapeMenu : MonoBehaviour
{
    // Overall menu state
    VisualElement uiRoot;
    public StyleSheet styleSheet;

    bool menuOpen = false;
    VisualElement container;

    /// <summary>
    /// Needs a UIDocument on the same GameObject. The names given to the buttons and to the
    /// status-value label are the keys that doUpdate queries.
    /// </summary>
    public void Setup()
    {
        uiRoot = GetComponent<UIDocument>().rootVisualElement;
        uiRoot.styleSheets.Add(styleSheet);

        container = new();
        uiRoot.Add(container);
        container.AddToClassList("menu");
        container.AddToClassList("blackout");
        container.AddToClassList("escape-menu");

        var header = new Label { text = "PIPERSPACE" };
        header.AddToClassList("menu-logo");
        container.Add(header);

        var tightDivider = new VisualElement();
        tightDivider.AddToClassList("menu-divider-tight");
        container.Add(tightDivider);

        var allButtons = new VisualElement();
        allButtons.AddToClassList("menu-button-group");
        container.Add(allButtons);

        var unstuckButton = new Button { text = "Unstuck" };
        unstuckButton.name = "unstuck";
        unstuckButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            FindFirstObjectByType<FirstPersonController>().teleportToRespawn();
        });
        allButtons.Add(unstuckButton);


        var saveButton = new Button { name = "save", text = "Save Game" };
        saveButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            // The save, host and stop-hosting calls are deferred variants, so the game carries
            // them out later rather than inside this click.
            PiperMain.p.game.SaveGameDeferred();
        });
        allButtons.Add(saveButton);

        var loadButton = new Button { name = "load", text = "Load Game" };
        loadButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.goToLoadGame();
        });
        allButtons.Add(loadButton);

        var beginHostingButton = new Button { name = "host", text = "Begin Hosting" };
        beginHostingButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.game.StartHostingDeferred();
        });
        allButtons.Add(beginHostingButton);

        var endHostingButton = new Button { name = "stophosting", text = "End Hosting" };
        endHostingButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.game.GoSingleplayerDeferred();
        });
        allButtons.Add(endHostingButton);
        
        var divider = new VisualElement();
        divider.AddToClassList("menu-divider");
        allButtons.Add(divider);

        var mainMenuButton = new Button { text = "Quit to Menu" };
        mainMenuButton.name = "quitToMenu";
        mainMenuButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.goToMainMenu();
        });
        allButtons.Add(mainMenuButton);

        var desktopButton = new Button { text = "Quit to Desktop" };
        desktopButton.name = "quitToDesktop";
        desktopButton.RegisterCallback<MouseUpEvent>(_ =>
        {
            Application.Quit();
        });
        allButtons.Add(desktopButton);
        
        var status = new VisualElement();
        status.AddToClassList("menu-status");
        status.Add(new Label {
            name = "status-key",
            text = "Mode:"
        });
        status.Add(new Label {
            name = "status-value",
        });
        container.Add(status);
        // Hidden until Escape opens the menu through SetMenuState.
        container.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Called each frame. While the menu is open it reapplies visibility, because the network mode
    /// can change while the menu is showing.
    /// </summary>
    public void doUpdate()
    {
        if (InputFixed.GetKeyDown(KeyCode.Escape))
        {
            SetMenuState(!menuOpen);
        }
        if (!menuOpen)
        {
            return;
        }

        var isSingleplayer = PiperMain.p.game.IsSinglePlayer();
        var isHosting = PiperMain.p.game.IsHostingMP();
        var isClient = PiperMain.p.game.IsClientInMP();

        // Traced by mode. Singleplayer shows Begin Hosting and Load, and hides End Hosting.
        // Hosting shows End Hosting and keeps Load in the layout, but Load is invisible because
        // its visibility is tied to singleplayer only. A client gets none of the three.
        container.Q<Button>("host").style.display = isSingleplayer ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("load").style.visibility = isSingleplayer ? Visibility.Visible : Visibility.Hidden;
        container.Q<Button>("stophosting").style.display = isHosting ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("load").style.display = isSingleplayer || isHosting ? DisplayStyle.Flex : DisplayStyle.None;

        var statusValue = container.Q<Label>("status-value");
        statusValue.EnableInClassList("status-single", isSingleplayer);
        statusValue.EnableInClassList("status-hosting", isHosting);
        statusValue.EnableInClassList("status-client", isClient);

        // Checked in order, so if several flags were true the last one wins. If none is true, the
        // label keeps its previous text, which is empty at first.
        if (isSingleplayer)
        {
            statusValue.text = "Singleplayer";
        }
        if (isHosting)
        {
            statusValue.text = "Hosting server";
        }
        if (isClient)
        {
            statusValue.text = "Client joined";
        }
    }
    /// <summary>
    /// Shows or hides the container and passes the state to the first FirstPersonController found,
    /// the same call DebugMenu makes.
    /// </summary>
    public void SetMenuState(bool state)
    {
        menuOpen = state;
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }
}
