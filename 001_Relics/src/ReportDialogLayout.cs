/*
 * Restyles existing UI panels at runtime, choosing the treatment by the concrete type of the
 * MonoBehaviour passed to Apply. Win and game-over panels get a full-screen dimming backdrop and a
 * settlement layout. Collection-style panels only have their exit button moved to the top-right
 * corner. Pause and options panels get a ReportDialogLayout component that rebuilds them around a
 * fixed design size and stores the surface, design size and, for options, a backdrop in its
 * fields. Fit then scales that surface to the root canvas, once right after building and again
 * every LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

// Applies one standard report structure to the runtime-built modal dialogs.
public class ReportDialogLayout : MonoBehaviour
{
    /// <summary>
    /// Transform that Fit scales. For pause it is a new child surface; for options it is the
    /// panel's own transform. It stays null until a Build method runs, which makes Fit return
    /// early.
    /// </summary>
    [SerializeField] private RectTransform surface;
    /// <summary>
    /// Set only by BuildOptions. It is a child of the scaled surface, so Fit divides its size by
    /// the scale to keep it covering the whole canvas.
    /// </summary>
    [SerializeField] private RectTransform backdrop;
    /// <summary>
    /// Unscaled size the surface is laid out at. Fit divides by it, so each Build method sets it
    /// before Fit first runs.
    /// </summary>
    [SerializeField] private Vector2 designSize;

    /// <summary>
    /// The type checks run in order and each branch returns, so a panel gets at most one treatment.
    /// Any type not listed is left unchanged. Repeat calls on a pause or options panel stop at the
    /// existing-component check.
    /// </summary>
    public static void Apply(MonoBehaviour owner)
    {
        if (owner is GameWinPanel || owner is GameOverPanel)
        {
            ConfigureSettlementBackdrop(owner);
            SettlementLayout.Attach(owner);
            return;
        }
        bool collectionPanel = owner is WeaponPanel
            || owner is LibraryPanel
            || owner is RoundLogsPanel
            || owner is BlackMarketPanel
            || owner is LabPanel
            || owner is LevelChoosePanel;
        if (collectionPanel)
        {
            ConfigureCollectionClose(owner);
            return;
        }
        bool isPause = owner is PausePanel;
        bool isOptions = owner is OptionsPanel;
        if (!isPause && !isOptions)
        {
            return;
        }
        // Without this guard a second call would add another component and build a second surface
        // on the same panel.
        if (owner.GetComponent<ReportDialogLayout>())
        {
            return;
        }
        ReportDialogLayout layout = owner.gameObject.AddComponent<ReportDialogLayout>();
        // The OptionsPanel pattern test comes first; a PausePanel falls through to BuildPause.
        if (owner is OptionsPanel options)
        {
            layout.BuildOptions(options);
        }
        else
        {
            layout.BuildPause();
        }
        // Fitting immediately means the first drawn frame is already scaled rather than waiting
        // for LateUpdate.
        layout.Fit();
    }

    /// <summary>
    /// Stretches the panel over its parent, hides the panel's own image and its content image, and
    /// then adds a dim backdrop. The backdrop's name doubles as a marker: once a child with that
    /// name exists, later calls return at the first check.
    /// </summary>
    private static void ConfigureSettlementBackdrop(MonoBehaviour owner)
    {
        if (!(owner.transform is RectTransform panel) || panel.Find("Report theme settlement backdrop"))
        {
            return;
        }
        panel.anchorMin = Vector2.zero;
        panel.anchorMax = Vector2.one;
        panel.offsetMin = panel.offsetMax = Vector2.zero;
        panel.localScale = Vector3.one;
        Image panelImage = panel.GetComponent<Image>();
        if (panelImage)
        {
            panelImage.enabled = false;
        }

        // The content child is looked up as "Panel" on a win panel and "bg" on a game-over panel.
        // If it is missing, only the panel image is hidden.
        Transform content = panel.Find(owner is GameWinPanel ? "Panel" : "bg");
        if (content)
        {
            Image contentImage = content.GetComponent<Image>();
            if (contentImage)
            {
                contentImage.enabled = false;
            }
        }

        RectTransform backdrop = NewSurface(panel, "Report theme settlement backdrop", Vector2.zero,
            new Color(0.005f, 0.012f, 0.026f, 0.83f));
        backdrop.anchorMin = Vector2.zero;
        backdrop.anchorMax = Vector2.one;
        backdrop.offsetMin = backdrop.offsetMax = Vector2.zero;
        // As first sibling the backdrop draws behind every other child of the panel.
        backdrop.SetAsFirstSibling();
        // As a raycast target the backdrop catches pointer events over the panel area, so they do
        // not reach UI drawn beneath it.
        backdrop.GetComponent<Image>().raycastTarget = true;
    }

    /// <summary>
    /// Only buttons that are direct children of the panel are considered. A button counts as an
    /// exit if any of its serialized onClick entries targets a TitleCanvas with BackButtonClick or
    /// the panel itself with CloseButtonClick. Every matching button is moved to the same corner
    /// spot.
    /// </summary>
    private static void ConfigureCollectionClose(MonoBehaviour owner)
    {
        foreach (Button button in owner.GetComponentsInChildren<Button>(true))
        {
            if (button.transform.parent != owner.transform)
            {
                continue;
            }
            bool exit = false;
            // The persistent count covers only inspector-assigned listeners. A button whose
            // handler is added in code with AddListener is not recognised here and is skipped.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                Object target = button.onClick.GetPersistentTarget(i);
                string method = button.onClick.GetPersistentMethodName(i);
                if ((target is TitleCanvas && method == "BackButtonClick") || (target == owner && method == "CloseButtonClick"))
                {
                    exit = true;
                }
            }
            if (!exit)
            {
                continue;
            }

            RectTransform rect = (RectTransform)button.transform;
            // Anchoring at the top-right corner with a centred pivot puts the button's centre 60
            // units left of and below that corner. On mobile the lab panel uses 76 units instead.
            rect.anchorMin = rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = new Vector2(-60, -60);
            bool mobileLabClose = owner is LabPanel && MobilePlanetAccess.IsMobile;
            if (mobileLabClose)
            {
                rect.anchoredPosition = new Vector2(-76, -76);
            }
            LayoutElement ignore = button.GetComponent<LayoutElement>();
            if (!ignore)
            {
                ignore = button.gameObject.AddComponent<LayoutElement>();
            }
            // ignoreLayout stops a layout group on the panel from overriding the corner position
            // set above.
            ignore.ignoreLayout = true;
            Image image = button.GetComponent<Image>();
            if (image)
            {
                image.enabled = true;
                image.sprite = null;
                image.overrideSprite = null;
                image.type = Image.Type.Simple;
                image.color = ReportUITheme.ButtonFill;
                image.raycastTarget = true;
                button.targetGraphic = image;
            }
            // The list includes the button's own graphic, which the transform check keeps.
            // Children whose names start with "Report theme " also stay visible; every other child
            // graphic is disabled.
            foreach (Graphic child in button.GetComponentsInChildren<Graphic>(true))
            {
                if (child.transform != rect && !child.name.StartsWith("Report theme "))
                {
                    child.enabled = false;
                }
            }
            button.transition = Selectable.Transition.ColorTint;
            MenuButtonTrim.Attach(button, false);
            // The glyph is 112 on the mobile lab panel and 64 everywhere else.
            ReportCloseGlyph.Attach(rect, mobileLabClose ? 112 : 64);
            if (owner is LibraryPanel && !button.GetComponent<LibraryClosePosition>())
            {
                button.gameObject.AddComponent<LibraryClosePosition>();
            }
            // Last sibling draws after the rest of the panel, so the button sits on top.
            rect.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Creates a centred child with a tinted Image. The name is what later Find calls match on.
    /// With a zero size, as used for the settlement backdrop, the caller must stretch the anchors
    /// itself.
    /// </summary>
    private static RectTransform NewSurface(Transform parent, string name, Vector2 size, Color color)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        RectTransform rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        Place(rect, Vector2.zero, size);
        go.GetComponent<Image>().color = color;
        return rect;
    }

    /// <summary>
    /// With anchors and pivot all at the centre, position is an offset from the parent's centre and
    /// size is the exact size. The scale is reset to one, so any scale must be set after calling
    /// this.
    /// </summary>
    private static void Place(RectTransform rect, Vector2 position, Vector2 size)
    {
        rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        rect.localScale = Vector3.one;
    }

    /// <summary>
    /// Reparents the title and the panel's direct-child buttons onto a new surface, so Fit scales
    /// them together. The panel image stays full-screen as a dim background behind the surface.
    /// </summary>
    private void BuildPause()
    {
        RectTransform title = transform.Find("title") as RectTransform;
        Button[] buttons = GetComponentsInChildren<Button>(true);

        Image background = GetComponent<Image>();
        if (background)
        {
            background.sprite = null;
            background.color = new Color(0.005f, 0.012f, 0.026f, 0.88f);
        }
        designSize = new Vector2(680, 540);
        surface = NewSurface(transform, "Dialog surface", designSize, ReportUITheme.Surface);
        if (title)
        {
            title.SetParent(surface, false);
            Place(title, new Vector2(0, 178), new Vector2(560, 56));
            StyleText(title, 34);
        }
        foreach (Button button in buttons)
        {
            if (button.transform.parent != transform)
            {
                continue;
            }
            // resumeButton goes to y 56, optionsButton to y -36, and every other direct-child
            // button to y -128, giving 92-unit steps down the 540-tall surface.
            float y = button.name == "resumeButton" ? 56 : button.name == "optionsButton" ? -36 : -128;
            RectTransform rect = (RectTransform)button.transform;
            rect.SetParent(surface, false);
            Place(rect, new Vector2(0, y), new Vector2(440, 64));
            StyleText(rect, 24);
            // The mobile pass overrides the desktop size and text after the desktop pass has been
            // applied, making buttons 500 by 80 with 30-size text.
            if (MobilePlanetAccess.IsMobile)
            {
                Place(rect, new Vector2(0, y), new Vector2(500, 80));
                StyleText(rect, 30);
            }
        }
    }

    /// <summary>
    /// Uses the panel itself as the scaled surface, so every page and control scales with it. Each
    /// page is placed and restyled first, then the close button, backdrop and visible surface are
    /// added.
    /// </summary>
    private void BuildOptions(OptionsPanel options)
    {
        surface = (RectTransform)transform;
        designSize = new Vector2(1120, 720);

        foreach (GameObject page in new[] { options.languagePanel, options.audioPanel, options.graphicsPanel, options.systemPanel, options.debugPanel })
        {
            if (!page)
            {
                continue;
            }
            RectTransform rect = page.transform as RectTransform;
            if (!rect)
            {
                continue;
            }
            // A page that has not been laid out yet can report a zero rect. It then falls back to
            // 1333 by 485, giving a scale of min(1, 1024/1333 ≈ 0.77, 500/485 ≈ 1.03) ≈ 0.77.
            Vector2 size = rect.rect.size;
            if (size.x < 1 || size.y < 1)
            {
                size = new Vector2(1333, 485);
            }
            // Place resets the scale, so it must run before the scale is set on the next lines.
            Place(rect, new Vector2(0, -58), size);
            float submenuScale = Mathf.Min(1f, Mathf.Min(1024f / size.x, 500f / size.y));
            rect.localScale = Vector3.one * submenuScale;
        }
        // These helpers place each page they handle again at 1024 by 500, and Place resets that
        // page's scale to one. The scale set above therefore stays only on pages they skip.
        ConfigureLanguageSpacing(options);
        ConfigureResolutionSize(options);
        ConfigureOtherOptions(options);
        if (GetComponent<VisualOptionsPanel>())
        {
            VisualOptionsPanel.Configure(options);
        }
        // This also resets the surface scale to one. The real scale comes from Fit.
        Place(surface, Vector2.zero, designSize);
        RectTransform markRow = transform.Find("optionMarks") as RectTransform;
        if (markRow)
        {
            // The 912-wide row is spaced 8 apart, with its children forced to fill the row height
            // and share its width.
            Place(markRow, new Vector2(-36, 262), new Vector2(912, 56));
            StyleText(markRow, 22);
            HorizontalLayoutGroup layout = markRow.GetComponent<HorizontalLayoutGroup>();
            if (layout)
            {
                layout.spacing = 8;
                layout.childControlWidth = layout.childControlHeight = layout.childForceExpandWidth = layout.childForceExpandHeight = true;
            }
        }
        // A close button is any direct child whose name starts with "close", in any letter case.
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            if (!button.name.ToLowerInvariant().StartsWith("close") || button.transform.parent != transform)
            {
                continue;
            }
            RectTransform rect = (RectTransform)button.transform;
            // On the 1120 by 720 surface the half extents are 560 and 360. A 72-wide button
            // centred at (502, 302) therefore has its edges 22 units inside the right and top
            // sides.
            Place(rect, new Vector2(502, 302), new Vector2(72, 72));
            foreach (Graphic child in button.GetComponentsInChildren<Graphic>(true))
            {
                // Existing ReportCloseGlyph graphics stay enabled, so a glyph already present is
                // not hidden.
                if (child.transform != rect && !(child is ReportCloseGlyph))
                {
                    child.enabled = false;
                }
            }
            FlatButton(button);
            ReportCloseGlyph.Attach(rect, 72);
            rect.SetAsLastSibling();
        }
        // The backdrop starts at 1920 by 1080, and Fit resizes it to the canvas. As first sibling
        // it draws behind everything else.
        backdrop = NewSurface(transform, "Report theme modal backdrop", new Vector2(1920, 1080), new Color(0.005f, 0.012f, 0.026f, 0.88f));
        backdrop.SetAsFirstSibling();
        Image root = GetComponent<Image>();
        if (root)
        {
            root.enabled = false;
        }
        // Index 1 puts this surface just after the backdrop and before the original children, so
        // the panel's contents draw over it. It is a child of the scaled surface and scales with
        // it.
        RectTransform visibleSurface = NewSurface(transform, "Dialog surface", designSize, ReportUITheme.Surface);
        visibleSurface.SetSiblingIndex(1);
        ReportPanelFrame.Attach(visibleSurface);
    }

    /// <summary>
    /// Gives the button a flat dark fill and stretches each label over it with a 12 by 6 inset.
    /// Labels are centred at size 24.
    /// </summary>
    private static void FlatButton(Button button)
    {
        Image image = button.GetComponent<Image>();
        if (image)
        {
            image.sprite = null;
            image.overrideSprite = null;
            image.type = Image.Type.Simple;
            image.color = new Color(0.05f, 0.12f, 0.17f, 1);
            button.targetGraphic = image;
        }
        foreach (Text text in button.GetComponentsInChildren<Text>(true))
        {
            RectTransform rt = text.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(12, 6);
            rt.offsetMax = new Vector2(-12, -6);
            text.alignment = TextAnchor.MiddleCenter;
        }
        StyleText(button.transform, 24);
    }

    /// <summary>
    /// Lays a toggle out as a 480 by 64 row. Its 36-wide box is centred at x -208, which leaves the
    /// box 14 units in from the row's left edge at -240. The label spans x -168 to 216. A null
    /// toggle is ignored.
    /// </summary>
    private static void OptionToggle(Toggle toggle, Vector2 position)
    {
        if (!toggle)
        {
            return;
        }
        RectTransform rect = (RectTransform)toggle.transform;
        Place(rect, position, new Vector2(480, 64));
        Image fieldImage = toggle.GetComponent<Image>();
        if (!fieldImage)
        {
            // An Image is added if none exists, so the toggle always has a target graphic for its
            // colour transitions.
            fieldImage = toggle.gameObject.AddComponent<Image>();
        }
        fieldImage.sprite = null;
        fieldImage.color = new Color(0.05f, 0.12f, 0.17f, 1);
        toggle.targetGraphic = fieldImage;
        RectTransform box = rect.Find("Background") as RectTransform;
        if (box)
        {
            Place(box, new Vector2(-208, 0), new Vector2(36, 36));
            Image boxImage = box.GetComponent<Image>();
            if (boxImage)
            {
                boxImage.sprite = null;
                boxImage.color = new Color(0.15f, 0.28f, 0.32f, 1);
            }
        }
        if (toggle.graphic)
        {
            Place(toggle.graphic.rectTransform, Vector2.zero, new Vector2(22, 22));
            Image mark = toggle.graphic as Image;
            if (mark)
            {
                mark.sprite = null;
            }
            toggle.graphic.color = new Color(0.3f, 1, 0.7f);
        }
        foreach (Text label in toggle.GetComponentsInChildren<Text>(true))
        {
            Place(label.rectTransform, new Vector2(24, 0), new Vector2(384, 56));
            label.alignment = TextAnchor.MiddleLeft;
        }
        StyleText(rect, 24);
    }

    private static void ConfigureOtherOptions(OptionsPanel options)
    {
        foreach (GameObject page in new[] { options.audioPanel, options.systemPanel, options.debugPanel })
        {
            if (!page)
            {
                continue;
            }
            Place((RectTransform)page.transform, new Vector2(0, -58), new Vector2(1024, 500));
            Image pageImage = page.GetComponent<Image>();
            if (pageImage)
            {
                pageImage.enabled = false;
            }
        }
        // The three toggles form a left column at x -250, 100 units apart.
        OptionToggle(options.noBgmToggle, new Vector2(-250, 130));
        OptionToggle(options.noAudioToggle, new Vector2(-250, 30));
        OptionToggle(options.noOreAudioToggle, new Vector2(-250, -70));
        Slider[] sliders = { options.bgmVolumeSlider, options.audioVolumeSlider };
        for (int index = 0; index < sliders.Length; index++)
        {
            Slider slider = sliders[index];
            if (!slider)
            {
                continue;
            }
            // Sliders form a right column at x 250: index 0 at y 100, index 1 at y -56. Each
            // slider's label sits 48 units above its centre.
            Place((RectTransform)slider.transform, new Vector2(250, 100 - index * 156), new Vector2(440, 40));
            foreach (Text label in slider.GetComponentsInChildren<Text>(true))
            {
                Place(label.rectTransform, new Vector2(0, 48), new Vector2(440, 40));
                label.alignment = TextAnchor.MiddleLeft;
            }
            foreach (Image image in slider.GetComponentsInChildren<Image>(true))
            {
                image.sprite = null;
                image.type = Image.Type.Simple;
                // The fill and handle take the accent colour; every other slider image gets the
                // dark track colour.
                image.color = image.transform == slider.fillRect || image.transform == slider.handleRect
                    ? ReportUITheme.Accent
                    : new Color(0.15f, 0.28f, 0.32f, 1);
            }
            StyleText(slider.transform, 24);
        }
        if (options.systemPanel)
        {
            int row = 0;
            foreach (Button button in options.systemPanel.GetComponentsInChildren<Button>(true))
            {
                // The post-increment places the first button at y 80, the next at -20, then -120.
                // This covers every button under the system page, including nested ones.
                Place((RectTransform)button.transform, new Vector2(0, 80 - row++ * 100), new Vector2(480, 64));
                FlatButton(button);
            }
        }
        if (options.debugPanel)
        {
            OptionsDebugPanel debug = options.debugPanel.GetComponent<OptionsDebugPanel>();
            if (debug)
            {
                debug.ConfigureLayout();
            }
        }
        // Language buttons named exactly "close" are hidden; all others get the flat style.
        foreach (Button back in options.languagePanel.GetComponentsInChildren<Button>(true))
        {
            if (back.name == "close")
            {
                back.gameObject.SetActive(false);
            }
            else
            {
                FlatButton(back);
            }
        }
        Image languageImage = options.languagePanel.GetComponent<Image>();
        if (languageImage)
        {
            languageImage.enabled = false;
        }
        Transform markRoot = options.transform.Find("optionMarks");
        if (markRoot)
        {
            foreach (Button mark in markRoot.GetComponentsInChildren<Button>(true))
            {
                FlatButton(mark);
            }
        }
    }

    /// <summary>
    /// Sets up a four-column grid. Four 234-wide cells plus three 24 gaps make 936 + 72 = 1008,
    /// exactly the grid width. Three rows need 3·104 + 2·22 = 356 of the 400 height, and a fourth
    /// row would need 482.
    /// </summary>
    private static void ConfigureLanguageSpacing(OptionsPanel options)
    {
        if (!options.languagePanel)
        {
            return;
        }
        RectTransform page = (RectTransform)options.languagePanel.transform;
        Place(page, new Vector2(0, -58), new Vector2(1024, 500));
        RectTransform grid = page.Find("languageButtons") as RectTransform;
        if (!grid)
        {
            return;
        }
        Place(grid, Vector2.zero, new Vector2(1008, 400));
        GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
        if (!layout)
        {
            layout = grid.gameObject.AddComponent<GridLayoutGroup>();
        }
        layout.enabled = true;
        layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layout.constraintCount = 4;
        layout.startCorner = GridLayoutGroup.Corner.UpperLeft;
        layout.startAxis = GridLayoutGroup.Axis.Horizontal;
        layout.childAlignment = TextAnchor.MiddleCenter;
        // Zero padding leaves all 1008 units for cells and gaps.
        layout.padding = new RectOffset();
        layout.cellSize = new Vector2(234, 104);
        layout.spacing = new Vector2(24, 22);
        StyleText(grid, 28);
        foreach (Text text in grid.GetComponentsInChildren<Text>(true))
        {
            text.alignment = TextAnchor.MiddleCenter;
            text.rectTransform.anchorMin = Vector2.zero;
            text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.offsetMin = new Vector2(12, 8);
            text.rectTransform.offsetMax = new Vector2(-12, -8);
        }
    }

    /// <summary>
    /// If either the dropdown or the graphics page is missing, the method returns and the
    /// full-screen toggle is not placed either.
    /// </summary>
    private static void ConfigureResolutionSize(OptionsPanel options)
    {
        Dropdown dropdown = options.resolutionDropDown;
        if (!dropdown || !options.graphicsPanel)
        {
            return;
        }
        Place((RectTransform)options.graphicsPanel.transform, new Vector2(0, -58), new Vector2(1024, 500));
        if (options.fullScreenToggle)
        {
            Place((RectTransform)options.fullScreenToggle.transform, new Vector2(0, 174), new Vector2(480, 64));
            StyleText(options.fullScreenToggle.transform, 28);
        }
        Place((RectTransform)dropdown.transform, new Vector2(0, 65), new Vector2(480, 64));
        StyleText(dropdown.transform, 28);
        if (dropdown.captionText)
        {
            RectTransform captionRect = dropdown.captionText.rectTransform;
            captionRect.anchorMin = Vector2.zero;
            captionRect.anchorMax = Vector2.one;
            captionRect.offsetMin = new Vector2(20, 8);
            // The caption stops 58 units from the right, which keeps it clear of the arrow. The
            // arrow spans 42 to 14 units from that edge.
            captionRect.offsetMax = new Vector2(-58, -8);
            dropdown.captionText.alignment = TextAnchor.MiddleLeft;
        }
        if (dropdown.transform.Find("Arrow") is RectTransform arrow)
        {
            Place(arrow, new Vector2(-28, 0), new Vector2(28, 28));
            // The anchors change after Place, so the -28 offset is measured from the dropdown's
            // right-middle point.
            arrow.anchorMin = arrow.anchorMax = new Vector2(1, 0.5f);
        }
        RectTransform template = dropdown.template;
        if (!template || !dropdown.itemText)
        {
            return;
        }
        // The list hangs below the dropdown: its top is 8 units under the dropdown's bottom edge,
        // its width matches the dropdown, and it is 300 tall.
        template.anchorMin = new Vector2(0, 0);
        template.anchorMax = new Vector2(1, 0);
        template.pivot = new Vector2(0.5f, 1);
        template.anchoredPosition = new Vector2(0, -8);
        template.sizeDelta = new Vector2(0, 300);
        ScrollRect scrollRect = template.GetComponent<ScrollRect>();
        // The item row is the Toggle above itemText. Dropdown clones it for each option, so these
        // settings give every row 52 units of height.
        Toggle item = dropdown.itemText.GetComponentInParent<Toggle>();
        if (item)
        {
            RectTransform itemRect = (RectTransform)item.transform;
            itemRect.anchorMin = new Vector2(0, 1);
            itemRect.anchorMax = new Vector2(1, 1);
            itemRect.pivot = new Vector2(0.5f, 1);
            itemRect.anchoredPosition = new Vector2(0, -4);
            itemRect.sizeDelta = new Vector2(0, 52);
            RectTransform labelRect = dropdown.itemText.rectTransform;
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = new Vector2(44, 6);
            labelRect.offsetMax = new Vector2(-12, -6);
            dropdown.itemText.alignment = TextAnchor.MiddleLeft;
            RectTransform box = item.graphic ? item.graphic.rectTransform : null;
            if (box)
            {
                Place(box, new Vector2(22, 0), new Vector2(22, 22));
                box.anchorMin = box.anchorMax = new Vector2(0, 0.5f);
            }
        }
        if (scrollRect)
        {
            scrollRect.scrollSensitivity = 36;
            scrollRect.horizontal = false;
            if (scrollRect.content)
            {
                scrollRect.content.sizeDelta = new Vector2(0, 60);
            }
            if (scrollRect.viewport)
            {
                scrollRect.viewport.anchorMin = Vector2.zero;
                scrollRect.viewport.anchorMax = Vector2.one;
                scrollRect.viewport.offsetMin = new Vector2(4, 4);
                // The 30-unit right inset leaves room for the 24-wide scrollbar placed 3 units
                // from the right edge.
                scrollRect.viewport.offsetMax = new Vector2(-30, -4);
            }
            if (scrollRect.verticalScrollbar)
            {
                RectTransform bar = (RectTransform)scrollRect.verticalScrollbar.transform;
                bar.anchorMin = new Vector2(1, 0);
                bar.anchorMax = Vector2.one;
                bar.pivot = new Vector2(1, 0.5f);
                bar.anchoredPosition = new Vector2(-3, 0);
                bar.sizeDelta = new Vector2(24, -8);
            }
        }
    }

    /// <summary>
    /// Best fit lets text shrink down to 16 but never grow past the given size. Inactive children
    /// are included.
    /// </summary>
    private static void StyleText(Transform root, int size)
    {
        foreach (Text label in root.GetComponentsInChildren<Text>(true))
        {
            label.fontSize = size;
            label.resizeTextForBestFit = true;
            label.resizeTextMinSize = 16;
            label.resizeTextMaxSize = size;
            label.color = ReportUITheme.Ink;
        }
    }

    /// <summary>
    /// Running after Update each frame picks up canvas size changes, such as a window resize.
    /// </summary>
    private void LateUpdate()
    {
        Fit();
    }

    private void Fit()
    {
        if (!surface)
        {
            return;
        }
        Canvas canvas = GetComponentInParent<Canvas>();
        if (!canvas)
        {
            return;
        }
        RectTransform root = canvas.rootCanvas.transform as RectTransform;
        if (!root)
        {
            return;
        }
        Vector2 rootSize = root.rect.size;
        // Keep a 24 px inset on each side of the modal surface.
        float scale = Mathf.Min(1f, Mathf.Min((rootSize.x - 48f) / designSize.x, (rootSize.y - 48f) / designSize.y));
        // The floor of 0.2 keeps a very small canvas from collapsing the dialog; below that point
        // the surface extends past the inset.
        scale = Mathf.Max(0.2f, scale);
        surface.localScale = Vector3.one * scale;
        if (backdrop)
        {
            // The backdrop is scaled along with the surface, so dividing by the scale cancels that
            // out. At 0.93 a 1280 by 720 canvas gives about 1371 by 771, which scales back to the
            // full canvas.
            backdrop.sizeDelta = rootSize / scale;
        }
    }
}
