/*
 * Drives the objectives panel from game state. update rebuilds the panel by asking a fixed chain
 * of quest stages, in order, whether each is still active; the first active one sets the heading
 * and fills pooled QuestItemElement rows. When a heading first appears the panel slides in. When
 * the heading later changes, the old rows are put back and a DOTween sequence swaps them for the
 * new ones with staggered callbacks, blocking rebuilds until it ends. update also sets the music
 * state and exposes flags saying which progress displays to show.
 */
using Galrara.PiperCircuit.SourceGenerator;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

public class QuestLogElement : VisualElement
{
    /// <summary>
    /// Snapshot of one row, used to restore or animate rows without rebuilding them from game
    /// state.
    /// </summary>
    private struct ItemState
    {
        public string title;
        public string description;
        public bool completed;
        public bool visible;
    }

    [PiperField]
    private Sequence _tween;
    /// <summary>
    /// True when ToggleVisibility last showed the panel; it starts false to match the "offscreen"
    /// class the constructor adds.
    /// </summary>
    private bool visable = false;
    /// <summary>
    /// Set when an objective change animation starts and cleared by its last callback; while true,
    /// update neither rebuilds nor compares rows.
    /// </summary>
    private bool _isTransitioning = false;

    World world
    {
        get
        {
            return PiperMain.p.game.world;
        }
    }

    public new class UxmlFactory : UxmlFactory<QuestLogElement> { }

    private Label heading;
    private Label substrateProgressLabel;
    private Label machineMakerProgressLabel;

    /// <summary>
    /// Next pooled row to fill; updateInner resets it to 0 before each rebuild.
    /// </summary>
    private int questItemsIndex = 0;
    /// <summary>
    /// Row pool that only grows: rows are reused by index, and surplus rows are hidden, never
    /// removed.
    /// </summary>
    private List<QuestItemElement> questItems = new List<QuestItemElement>();

    public QuestLogElement()
    {
        Label subheading = new Label()
        {
            text = "OBJECTIVES"
        };
        subheading.AddToClassList("objectives-header");
        Add(subheading);

        heading = new Label()
        {
            text = "",
            name = "quest-heading"
        };
        heading.AddToClassList("hudtext-large-bold");
        Add(heading);

        _tween = DOTween.Sequence();
        AddToClassList("offscreen");
    }

    private void SetHeading(String text)
    {
        // Stored upper-cased, so the heading comparisons in update see the same casing on both
        // sides.
        heading.text = text.ToUpper();
    }

    /// <summary>
    /// Fills the next pooled row, creating and attaching a new QuestItemElement only when every
    /// existing row is already used in this rebuild. Example: with 2 pooled rows, a third call in
    /// one rebuild grows the pool to 3.
    /// </summary>
    private void addQuestItem(String title, String description = "", bool completed = false)
    {
        if (questItemsIndex >= questItems.Count)
        {
            QuestItemElement questElement = new QuestItemElement();
            questItems.Add(questElement);
            Add(questElement);
        }

        QuestItemElement questItem = questItems[questItemsIndex];
        questItem.title = title;
        questItem.description = description;
        questItem.setCompleted(completed);
        questItem.style.display = DisplayStyle.Flex;
        questItemsIndex += 1;
    }

    public bool shouldShowSubstrateProgress = false;
    public bool shouldShowLifeSupportProgress = false;
    public bool musicStarted = false;

    /// <summary>
    /// First stage; it is done once more than one door counts as opened. Returning true means this
    /// stage filled the panel and later stages must not run.
    /// </summary>
    private bool questOpenHackSpikeDoor()
    {
        int unlockedHackSpike = getOpenedHackSpikeDoorCount();
        // Runs before the early return, so it also holds while later stages are active. Example: 2
        // opened doors returns false with musicStarted left false, while 3 returns false with
        // musicStarted set.
        if (unlockedHackSpike >= 3) {
            musicStarted = true;
        }
        if (unlockedHackSpike > 1)
        {
            return false;
        }

        SetHeading("Exit the cryo storage chamber");
        // The first two rows complete together, once a hack spike is held or any door has been
        // opened.
        addQuestItem("Find the secret compartment", "", world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike) > 0 || unlockedHackSpike > 0);
        addQuestItem("Pick up a hack spike", "", world.data.inventory.getCount(InventoryItemPrototypeId.HackSpike) > 0 || unlockedHackSpike > 0);
        addQuestItem("Use the hack spike on the door", "", unlockedHackSpike > 0);
        addQuestItem("Pass through decontamination", "", unlockedHackSpike > 1);
        
        return true;
    }

    private bool questReplaceBrokenPipes()
    {
        if (PipePuzzleSatisfied())
        {
            return false;
        }

        SetHeading("Repair local access");
        addQuestItem("Remove broken pipes", "", world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) > 0);
        addQuestItem("Replace pipes", "", PipePuzzleSatisfied());

        return true;
    }

    /// <summary>
    /// Reads node 0 of the first allocated PipePuzzle prop and returns false when no such prop is
    /// found.
    /// </summary>
    private bool PipePuzzleSatisfied()
    {
        unsafe
        {
            for (int i = 0; i < world.props.slabs.size; i++)
            {
                Prop* prop = world.props.slabs.get(i);
                if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.PipePuzzle)
                {
                    Node* node = world.get(prop->getNode(0));
                    return node->satisfied;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Skipped only after the substrate maker has been visited and either a substrate is held or
    /// InternalNetwork research is unlocked.
    /// </summary>
    private bool questGoToSubstrateMaker()
    {
        if (world.data.goalData.hasBeenToSubstrateMaker) {
            if (world.data.inventory.getCount(InventoryItemPrototypeId.Substrate) > 0 || PiperMain.p.game.world.data.researchData.getUnlocked(ResearchId.InternalNetwork))
            {
                return false;
            }
        }
        SetHeading("Unlock tech");
        addQuestItem("Go to the substrate maker", "", world.data.goalData.hasBeenToSubstrateMaker);
        addQuestItem("Take the Tech Substrate", "", world.data.inventory.getCount(InventoryItemPrototypeId.Substrate) > 0);

        return true;
    }

    /// <summary>
    /// Counts allocated door props of the four listed prototypes whose getUpgraded(0) is true. With
    /// a neededId other than None, only doors of that access level count.
    /// </summary>
    private int getOpenedHackSpikeDoorCount(ResearchId neededId = ResearchId.None)
    {
        int unlockedHackSpike = 0;
        unsafe
        {
            for (int i = 0; i < world.props.slabs.size; i++)
            {
                Prop* prop = world.props.slabs.get(i);
                if (prop->slabHeader.allocated)
                {
                    if (prop->prototypeId == PropPrototypeId.DoorSingleItem || prop->prototypeId == PropPrototypeId.DoorMaint || prop->prototypeId == PropPrototypeId.DoorGarageItem || prop->prototypeId == PropPrototypeId.DoorSingleGlass)
                    {
                        if (prop->getUpgraded(0))
                        {
                            if (neededId == ResearchId.None || prop->data.door.accessLevel == neededId)
                            {
                                unlockedHackSpike++;
                            }
                        }
                    }
                }

            }
        }

        return unlockedHackSpike;
    }

    private bool questExplore()
    {
        // Done once any door at the WildSpark access level counts as opened.
        int unlockedHackSpike = getOpenedHackSpikeDoorCount(ResearchId.WildSpark);
        if (unlockedHackSpike > 0)
        {
            return false;
        }

        SetHeading("The second Substrate");
        addQuestItem("Gain access to the Workshop area", "", world.data.researchData.getUnlocked(ResearchId.InternalNetwork));
        addQuestItem("Overclock the substrate maker", "Each overclocker that is connected will speed up the process of making a Substrate.", getSatisfiedOverclockers() > 0);
        addQuestItem("Open up the second workshop", "", unlockedHackSpike > 0);

        return true;
    }

    /// <summary>
    /// Counts allocated EndGoalSink props whose node 0 is satisfied.
    /// </summary>
    private int getSatisfiedOverclockers()
    {
        int satisfiedOverClockers = 0;
        unsafe
        {
            for (int i = 0; i < world.props.slabs.size; i++)
            {
                Prop* prop = world.props.slabs.get(i);
                if (prop->slabHeader.allocated)
                {
                    if (prop->prototypeId == PropPrototypeId.EndGoalSink) {
                        Node* node1 = world.get(prop->getNode(0));
                        if (node1->satisfied)
                        {
                            satisfiedOverClockers += 1;
                        }
                    }
                }
            }
        }
        return satisfiedOverClockers;
    }

    private bool questUpdateOpenDoor()
    {
        // Done once a DeepMaintenance door counts as opened or life support has been visited.
        int unlockedHackSpike = getOpenedHackSpikeDoorCount(ResearchId.DeepMaintenance);
        if (unlockedHackSpike > 0 || world.data.goalData.hasBeenToLifeSupport)
        {
            return false;
        }

        SetHeading("Tackling security");
        // This row needs more than 5 opened doors of any level; the next needs more than 2 at the
        // WildAether level.
        addQuestItem("Craft and use a Hack Spike", "Hack Spikes can be made in the Fabricator", getOpenedHackSpikeDoorCount(ResearchId.None) > 5);
        addQuestItem("Explore the Storage area", "", getOpenedHackSpikeDoorCount(ResearchId.WildAether) > 2);
        addQuestItem("Get into the Security checkpoint", "", world.data.goalData.hasBeenToSecurity);
        addQuestItem("Gain access to Life Support", "", getOpenedHackSpikeDoorCount(ResearchId.DeepMaintenance) > 0);

        return true;
    }

    private bool questUpdateActivateLifeSupport()
    {
        if (world.data.goalData.hasBeenToLifeSupport && world.data.goalData.lifeSupportHasBeenOverFirstThreshold)
        {
            return false;
        }

        SetHeading("Fix life support");
        
        addQuestItem("Go to the life support machine", "", world.data.goalData.hasBeenToLifeSupport);
        // From the first visit on, the life support progress display is requested.
        if (world.data.goalData.hasBeenToLifeSupport) {
            shouldShowLifeSupportProgress = true;
        }

        // Always shown unfinished; this stage ends only through the check at its top.
        addQuestItem("Raise life support to " + Utils.formatSecondsAsTime(Constants.lifeSupportFirstThresholdTime), "", false);
        
        return true;
    }

    private void questUpdateFinal() {
        // Adds no rows, so after updateInner has hidden them all the panel shows only this
        // heading.
        SetHeading("YOU'RE WINNER");
    }

    private List<ItemState> SaveItemStates()
    {
        List<ItemState> states = new List<ItemState>();
        foreach (QuestItemElement item in questItems)
        {
            states.Add(new ItemState
            {
                title = item.title,
                description = item.description,
                completed = item.isCompleted,
                visible = item.style.display == DisplayStyle.Flex
            });
        }
        return states;
    }

    /// <summary>
    /// Rows beyond the snapshot, which the latest rebuild may have just created, are hidden.
    /// </summary>
    private void RestoreItemStates(List<ItemState> states)
    {
        for (int i = 0; i < questItems.Count; i++)
        {
            if (i < states.Count)
            {
                questItems[i].title = states[i].title;
                questItems[i].description = states[i].description;
                questItems[i].setCompleted(states[i].completed);
                questItems[i].style.display = states[i].visible ? DisplayStyle.Flex : DisplayStyle.None;
            }
            else
            {
                questItems[i].style.display = DisplayStyle.None;
            }
        }
    }

    /// <summary>
    /// Builds one timeline: visible rows leave one by one, then the content is swapped, then the
    /// new visible rows enter one by one, and finally _isTransitioning is cleared. Example: 3 rows
    /// leave at 0, 0.08 and 0.16 s; the swap runs at 0.24 + 0.55 = 0.79; 2 rows enter at 0.94 and
    /// 1.02; the flag clears at 0.94 + 0.16 + 0.55 = 1.65.
    /// </summary>
    private void AnimateObjectiveChange(String newHeading, List<ItemState> newItems)
    {
        // Replacing the sequence stops pending callbacks from an earlier show, hide or change.
        _tween.Kill();
        _tween = DOTween.Sequence();

        float currentTime = 0f;
        float staggerDelay = 0.08f;

        foreach (QuestItemElement item in questItems)
        {
            if (item.style.display == DisplayStyle.Flex)
            {
                QuestItemElement captured = item;
                _tween.InsertCallback(currentTime, () => captured.SetOffScreen());
                currentTime += staggerDelay;
            }
        }

        float transitionStart = currentTime + 0.55f;

        _tween.InsertCallback(transitionStart, () =>
        {
            SetHeading(newHeading);
            for (int i = 0; i < questItems.Count; i++)
            {
                if (i < newItems.Count && newItems[i].visible)
                {
                    questItems[i].title = newItems[i].title;
                    questItems[i].description = newItems[i].description;
                    questItems[i].setCompleted(newItems[i].completed);
                    questItems[i].style.display = DisplayStyle.Flex;
                    // Refilled rows start off screen so the staggered SetOnScreen callbacks below
                    // can bring them in.
                    questItems[i].SetOffScreen();
                }
                else
                {
                    questItems[i].style.display = DisplayStyle.None;
                }
            }
        });

        float animateInStart = transitionStart + 0.15f;
        int visibleItemCount = 0;
        for (int i = 0; i < newItems.Count; i++)
        {
            if (newItems[i].visible)
            {
                int capturedIndex = i;
                float delay = animateInStart + (visibleItemCount * staggerDelay);
                _tween.InsertCallback(delay, () =>
                {
                    if (capturedIndex < questItems.Count)
                    {
                        questItems[capturedIndex].SetOnScreen();
                    }
                });
                visibleItemCount++;
            }
        }

        float totalDuration = animateInStart + (visibleItemCount * staggerDelay) + 0.55f;
        _tween.InsertCallback(totalDuration, () => _isTransitioning = false);

        _tween.Play();
    }

    /// <summary>
    /// The caller must run this repeatedly. The steps must stay in order: snapshot the heading and
    /// rows, rebuild from game state, then compare headings to choose between the first slide-in,
    /// an animated change, or keeping the rebuilt rows.
    /// </summary>
    public void update()
    {
        // Compared below after updateInner may have changed musicStarted, so the first call on
        // which it turns true requests PlayFirstTrack and later calls request Playing.
        var wasMusicStarted = musicStarted;
        if (!_isTransitioning)
        {
            String oldHeading = heading.text;
            List<ItemState> oldQuestState = SaveItemStates();

            updateInner();

            if (oldHeading == "" && heading.text != "")
            {
                // First non-empty heading: ToggleVisibility flips visable from false to true and
                // slides the panel and its rows in with half-second gaps.
                ToggleVisibility(false);
            }
            else if (oldHeading != "" && heading.text != oldHeading)
            {
                String newHeading = heading.text;
                List<ItemState> newQuestState = SaveItemStates();

                // The rebuild already wrote the new content; putting the old heading and rows back
                // lets the animation start from what is on screen.
                heading.text = oldHeading;
                RestoreItemStates(oldQuestState);

                _isTransitioning = true;
                AnimateObjectiveChange(newHeading, newQuestState);
            }
        }
        // During a transition updateInner is skipped, so musicStarted keeps the value from the
        // last rebuild.
        if (musicStarted)
        {
            if (!wasMusicStarted)
            {
                PiperMain.p.game.musicManager.setState(MusicState.PlayFirstTrack);
            }
            else
            {
                PiperMain.p.game.musicManager.setState(MusicState.Playing);
            }
        } else
        {
            PiperMain.p.game.musicManager.setState(MusicState.Stopped);
        }
    }

    /// <summary>
    /// Stages run in story order and the first one returning true wins. The progress flags are
    /// reset first and turned on only by reaching the stages after the substrate maker and life
    /// support steps.
    /// </summary>
    private void updateInner()
    {
        for (int i = 0; i < questItems.Count; i++)
        {
            questItems[i].style.display = DisplayStyle.None;
        }
        questItemsIndex = 0;

        shouldShowSubstrateProgress = false;
        shouldShowLifeSupportProgress = false;

        musicStarted = false;
        if (questOpenHackSpikeDoor())
        {
            return;
        }

        if (questReplaceBrokenPipes())
        {
            return;
        }

        if (questGoToSubstrateMaker())
        {
            return;
        }

        shouldShowSubstrateProgress = true;

        if (questExplore())
        {
            return;
        }

        if (questUpdateOpenDoor())
        {
            return;
        }

        shouldShowLifeSupportProgress = world.data.goalData.hasBeenToLifeSupport;

        if (questUpdateActivateLifeSupport()) {
            return;
        }

        shouldShowLifeSupportProgress = true;

        questUpdateFinal();
    }

    /// <summary>
    /// Each call flips visable and kills any running sequence. Showing removes the panel's
    /// "offscreen" class first, then each row's in child order; hiding moves the rows off in
    /// reverse order and the panel last. Unless skip is true, 0.5 s passes between rows.
    /// </summary>
    public void ToggleVisibility(bool skip = false)
    {
        _tween.Kill();
        _tween = DOTween.Sequence();

        visable = !visable;

        if (visable)
        {
            _tween.AppendCallback(SetOnScreen);

            // hierarchy.Children also holds the heading labels, which the type check skips; rows
            // hidden by display are still moved on screen.
            foreach (VisualElement child in hierarchy.Children())
            {
                if (child is QuestItemElement)
                {
                    if (skip == false)
                    {
                        _tween.AppendInterval(0.5f);
                    }
                    _tween.AppendCallback(() => (child as QuestItemElement).SetOnScreen());
                }
            }

            _tween.Play();
        }
        else
        {
            foreach (VisualElement child in hierarchy.Children().Reverse())
            {
                if (child is QuestItemElement)
                {
                    _tween.AppendCallback(() => (child as QuestItemElement).SetOffScreen());
                    if (skip == false)
                    {
                        _tween.AppendInterval(0.5f);
                    }
                }
            }
            _tween.AppendCallback(SetOffScreen);
            _tween.Play();
        }
    }

    public void SetOffScreen()
    {
        AddToClassList("offscreen");
    }

    public void SetOnScreen()
    {
        RemoveFromClassList("offscreen");
    }
}
