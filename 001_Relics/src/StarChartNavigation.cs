/*
 * Turns the level-select panel into a vertically scrolling star chart. Build moves each
 * LevelDataContainer card onto a generated scroll content, computes its node position in points,
 * hides the old list, and then calls Refresh. Update calls Refresh every 0.1 s; Refresh and
 * RefreshVisibility re-read the unlock, clear, demo and restriction state, lay the nodes out
 * again, rewrite the captions and mark the StarChartRoutes graphic dirty. StarChartRoutes reads
 * the shared points array and the map's status queries to draw stars, dashed routes, chevrons and
 * node rings as one mesh. An index into points, captions and owner.containerList names the same
 * level, so all three keep the order set by the sort in Build.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// Navigation map for the level-select panel. It layers onto the existing
// LevelChoosePanel containers: each visible level becomes a node on a route.
public class StarChartNavigation : MonoBehaviour {
  /// <summary>
  /// Simplified and traditional Chinese both get the zh text; every other language gets the English
  /// text.
  /// </summary>
  static string L(string zh, string en) {
    return (LocalizationManager.Instance.CurrentLang == Lang.zh || LocalizationManager.Instance.CurrentLang == Lang.zhTW) ? zh : en;
  }
  /// <summary>
  /// Node positions in content space, parallel to the sorted owner.containerList. The y values are
  /// negative because the content is pivoted at its top edge.
  /// </summary>
  public Vector2[] points;
  LevelChoosePanel owner; RectTransform content, viewport; ScrollRect scroll; StarChartRoutes routes;
  /// <summary>
  /// refreshAt holds the unscaled time before which Update skips Refresh.
  /// </summary>
  Text[] captions; Text log, heading, legend; float refreshAt;

  public static StarChartNavigation Build(LevelChoosePanel panel) {
    // May be null. When present it supplies the map's position and size, and it is hidden once the
    // cards have been moved.
    ScrollRect old = panel.containerPrefab.GetComponentInParent<ScrollRect>();
    // Dark fullscreen backdrop placed behind everything else in the panel.
    RectTransform background = Box(panel.transform, "Full screen navigation background", Vector2.zero, Vector2.zero);
    background.anchorMin = Vector2.zero; background.anchorMax = Vector2.one;
    background.offsetMin = background.offsetMax = Vector2.zero;
    background.SetAsFirstSibling();
    background.gameObject.AddComponent<CanvasRenderer>();
    background.gameObject.AddComponent<Image>().color = new Color(0.008f,0.015f,0.025f,1);

    // Place the map over the original level list's scroll rect when there is one.
    RectTransform root = Box(panel.transform, "航行日志 · Star chart", Vector2.zero, new Vector2(985,816));
    root.anchoredPosition = new Vector2(-226,37);
    // Without an old scroll rect, the map keeps the fixed 985x816 size at (-226,37).
    if (old) { RectTransform r = (RectTransform)old.transform; root.position = r.position; root.sizeDelta = r.rect.size; }
    root.gameObject.AddComponent<Image>().color = Color.clear;
    StarChartNavigation map = root.gameObject.AddComponent<StarChartNavigation>(); map.owner = panel;
    Font font = panel.containerPrefab.levelIndexText.font;
    Text title = MakeText(root, font, L("航 行 日 志","NAVIGATION LOG"), 26); rect(title,new Vector2(.5f,1),new Vector2(0,-36),new Vector2(800,45)); map.heading = title;
    map.log = MakeText(root, font, "", 19); rect(map.log,new Vector2(.5f,1),new Vector2(0,-76),new Vector2(900,34));

    // The insets leave 54 units at the bottom for the legend and 108 at the top for the heading
    // and log.
    map.viewport = Box(root, "Map viewport", Vector2.zero, Vector2.zero); map.viewport.anchorMin = Vector2.zero; map.viewport.anchorMax = Vector2.one; map.viewport.offsetMin = new Vector2(16,54); map.viewport.offsetMax = new Vector2(-16,-108);
    map.viewport.gameObject.AddComponent<Image>().color = Color.clear; map.viewport.gameObject.AddComponent<RectMask2D>();
    map.scroll = map.viewport.gameObject.AddComponent<ScrollRect>(); map.scroll.viewport = map.viewport; map.scroll.horizontal = false; map.scroll.movementType = ScrollRect.MovementType.Clamped; map.scroll.scrollSensitivity = 55;
    // 162 is the sum of the viewport's top and bottom insets. With 12 non-endless levels the
    // content is 12*165+110 = 2090 tall unless the viewport is taller. Hidden levels are counted
    // here, and RefreshVisibility later resizes the content using visible levels only.
    map.content = Box(map.viewport,"Flight route",Vector2.zero,new Vector2(root.rect.width-32,Mathf.Max(root.rect.height-162,panel.containerList.FindAll(node => !node.levelDataSO.endlessLevel).Count*165+110))); map.content.anchorMin = map.content.anchorMax = new Vector2(.5f,1); map.content.pivot = new Vector2(.5f,1); map.scroll.content=map.content;

    RectTransform canvasRect = Box(map.content,"Routes and stars",Vector2.zero,Vector2.zero); canvasRect.anchorMin=Vector2.zero;canvasRect.anchorMax=Vector2.one;canvasRect.pivot=new Vector2(.5f,1);canvasRect.offsetMin=canvasRect.offsetMax=Vector2.zero;
    canvasRect.gameObject.AddComponent<CanvasRenderer>();
    // The route mesh covers the whole content, so it is kept out of pointer raycasts.
    map.routes = canvasRect.gameObject.AddComponent<StarChartRoutes>(); map.routes.map=map; map.routes.raycastTarget=false;

    // After this sort, list neighbours are levelIndex neighbours, which RouteParent's backward
    // search relies on.
    panel.containerList.Sort((a,b)=>a.levelDataSO.levelIndex.CompareTo(b.levelDataSO.levelIndex));
    map.points=new Vector2[panel.containerList.Count]; map.captions=new Text[map.points.Length]; int node=0;
    // Nodes snake upward from the bottom. Node 0 gets x = sin(-1)*0.30w ≈ -0.25w and y = -H+110.
    // Node 1 gets sin(-0.05) ≈ centre, 165 higher. Node 2 gets sin(0.9)*0.30w ≈ +0.23w.
    for (int i=0;i<map.points.Length;i++) if(!panel.containerList[i].levelDataSO.endlessLevel){map.points[i]=new Vector2(Mathf.Sin(node*.95f-1)*map.content.rect.width*.30f,-map.content.rect.height+110+node*165f);node++;}
    // This is a second pass because endless nodes need their parent's point. Each one sits 35
    // above its parent on the opposite side. With no parent it measures from the origin, so it
    // lands on the left.
    for (int i=0;i<map.points.Length;i++) if(panel.containerList[i].levelDataSO.endlessLevel){int parent=map.RouteParent(i); Vector2 p=parent>=0?map.points[parent]:Vector2.zero; map.points[i]=new Vector2(p.x>=0?-map.content.rect.width*.30f:map.content.rect.width*.30f,p.y+35);}
    for (int i=0;i<map.points.Length;i++) {
      LevelDataContainer c=panel.containerList[i]; RectTransform cr=(RectTransform)c.transform; cr.SetParent(map.content,false); cr.anchorMin=cr.anchorMax=new Vector2(.5f,1); cr.pivot=new Vector2(.5f,.5f); cr.anchoredPosition=map.points[i];
      // DOKill runs before the scale reset so that a running tween cannot overwrite the reset.
      cr.sizeDelta=c.levelDataSO.endlessLevel?new Vector2(190,190):new Vector2(130,130); c.transform.DOKill(false); c.transform.localScale=Vector3.one; c.enterSize=1.1f;
      // Reuse the original level card as a map node, hiding its index, demo label and stars.
      RectTransform ir=c.iconImage.rectTransform; ir.anchorMin=ir.anchorMax=new Vector2(.5f,.5f); c.iconImage.rectTransform.anchoredPosition=Vector2.zero;
      GameEngine.FixImageWithSize(c.iconImage,c.levelDataSO.endlessLevel?140:86);
      c.levelIndexText.gameObject.SetActive(false); if(c.notAvailableInDemoText)c.notAvailableInDemoText.gameObject.SetActive(false); foreach(Image s in c.starList)if(s)s.gameObject.SetActive(false); if(c.starPrefab)c.starPrefab.gameObject.SetActive(false);
      Text caption=MakeText(map.content,font,"",20); map.captions[i]=caption; RectTransform cap=caption.rectTransform; cap.anchorMin=cap.anchorMax=new Vector2(.5f,1); cap.anchoredPosition=map.points[i]+new Vector2(0,c.levelDataSO.endlessLevel?-108:-76); cap.sizeDelta=new Vector2(c.levelDataSO.endlessLevel?290:390,38);
      // The delay is capped at five steps, so the longest is 0.175 s. SetUpdate(true) lets the
      // tween play while timeScale is 0, and SetLink ends it with the card.
      c.transform.localScale=Vector3.one*.8f; c.transform.DOScale(1,.28f).SetDelay(Mathf.Min(i,5)*.035f).SetEase(Ease.OutBack).SetUpdate(true).SetLink(c.gameObject);
    }
    if (old) old.gameObject.SetActive(false); if(panel.selectBox)panel.selectBox.gameObject.SetActive(false); if(panel.arrow)panel.arrow.gameObject.SetActive(false);
    Text mapLegend=MakeText(root,font,L("● 已抵达    ◉ 可航行    ○ 未解锁      ·      拖动 / 滚轮浏览航线","CLEARED / AVAILABLE / LOCKED   ·   DRAG OR SCROLL TO EXPLORE"),18); map.legend=mapLegend; rect(mapLegend,new Vector2(.5f,0),new Vector2(0,26),new Vector2(940,40));
    map.Refresh(); return map;
  }

  public bool IsEndless(int i){return owner.containerList[i].levelDataSO.endlessLevel;}
  public bool IsVisible(int i){return !owner.containerList[i].levelDataSO.hideInLevelChoosePanel;}
  /// <summary>
  /// An endless level hangs off the visible non-endless level with levelIndex 11. Any other level
  /// hangs off the nearest earlier visible non-endless level. -1 means no route is drawn.
  /// </summary>
  public int RouteParent(int i){if(IsEndless(i)){for(int j=0;j<owner.containerList.Count;j++)if(IsVisible(j)&&!IsEndless(j)&&owner.containerList[j].levelDataSO.levelIndex==11)return j;return -1;}for(int j=i-1;j>=0;j--)if(IsVisible(j)&&!IsEndless(j))return j;return -1;}
  /// <summary>
  /// All three conditions must hold. The demo check blocks a level only when demo mode is on.
  /// </summary>
  public bool IsAvailable(int i){return !MobilePlanetAccess.IsRestricted(owner.containerList[i].levelDataSO) && owner.containerList[i].unlocked && (!DebugManager.instance.demo || !owner.containerList[i].levelDataSO.notAvailableInDemo);}
  public bool IsSelected(int i){return owner.containerList[i].levelDataSO==owner.currentLevelData;}
  public bool IsCleared(int index){return Cleared(owner.containerList[index].levelDataSO);}
  /// <summary>
  /// Endless levels never count as cleared. Any other level is cleared when the save has an entry
  /// for its levelNameKey with at least one passed difficulty.
  /// </summary>
  bool Cleared(LevelDataSO data){if(data.endlessLevel)return false;foreach(LevelDifficultyData d in GameFileManager.instance.currentGameFile.unlockedLevelDifficultyDataList)if(d!=null&&d.levelName==data.levelNameKey&&d.passedLevelDifficultyList!=null&&d.passedLevelDifficultyList.Count>0)return true;return false;}
  public void Refresh(){
    // Returns early until Build has assigned owner and points.
    if(owner==null || points==null) return;
    RefreshVisibility();
    if(heading) heading.text=L("航 行 日 志","NAVIGATION LOG");
    if(legend) legend.text=L("● 已抵达    ◉ 可航行      ·      拖动 / 滚轮浏览航线","CLEARED / AVAILABLE   ·   DRAG OR SCROLL TO EXPLORE");
    // When restrictions apply, the notice replaces the whole legend.
    if (legend && MobileWeaponAccess.RestrictionsApply) legend.text=MobileWeaponAccess.Notice;
    for(int i=0;i<points.Length;i++)if(IsVisible(i)){LevelDataContainer d=owner.containerList[i];d.containerImage.color=Color.clear;GameEngine.FixImageWithSize(d.iconImage,d.levelDataSO.endlessLevel?140:86);d.levelIndexText.gameObject.SetActive(false);if(d.notAvailableInDemoText)d.notAvailableInDemoText.gameObject.SetActive(false);
      // Locked icons are drawn as black silhouettes.
      d.iconImage.color = d.unlocked ? Color.white : new Color(0f,0f,0f,1f);
      // Cleared takes priority over available, and available over locked. The demo and restriction
      // checks below can still overwrite the status.
      string status=Cleared(d.levelDataSO)?L("已抵达","CLEARED"):IsAvailable(i)?L("可航行","AVAILABLE"):L("未解锁","LOCKED");
      if(d.unlocked && DebugManager.instance.demo && d.levelDataSO.notAvailableInDemo) status=L("试玩不可用","FULL GAME");
      string name = d.unlocked ? " · "+d.levelDataSO.GetDisplayName() : "";
      bool restricted = d.unlocked && MobilePlanetAccess.IsRestricted(d.levelDataSO);
      if (restricted) { status = L("已解锁","UNLOCKED"); name = " · " + d.levelDataSO.GetDisplayName(); captions[i].name="Report theme mobile restricted planet"; }
      // For example, levelIndex 7 gives "07 · Name   /   AVAILABLE". Locked levels show no name.
      captions[i].text=(d.levelDataSO.endlessLevel?"∞":d.levelDataSO.levelIndex.ToString("00"))+name+"   /   "+status;
      captions[i].color=IsSelected(i)?new Color(.45f,1,.85f):new Color(.65f,.77f,.86f);
      // The amber colour overrides the selection highlight.
      if(restricted) captions[i].color = new Color(1f,.8f,.35f);
    }
    if(owner.currentLevelData) log.text=L("航行目标  /  ","DESTINATION  /  ")+(owner.currentLevelData.endlessLevel?"∞":owner.currentLevelData.levelIndex.ToString("00"))+" · "+owner.currentLevelData.GetDisplayName();
    // The selected ring's pulse reads the time only when the mesh is rebuilt, so this call every
    // 0.1 s is also what animates the pulse.
    routes.SetVerticesDirty();
  }
  // Shows only the levels visible in the panel and lays their nodes out again
  // in levelIndex order.
  void RefreshVisibility(){int visible=0;for(int i=0;i<points.Length;i++){bool v=IsVisible(i);LevelDataContainer data=owner.containerList[i];data.unlocked=LevelDataContainer.IsRevealed(data.levelDataSO);if(data.iconImage)data.iconImage.color=data.unlocked?Color.white:new Color(0,0,0,1);if(data.gameObject.activeSelf!=v)data.gameObject.SetActive(v);captions[i].gameObject.SetActive(v);if(v&&!IsEndless(i))visible++;}
    // The content is never shorter than the viewport. Nodes use the same sine layout as Build,
    // counting only visible levels.
    content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,Mathf.Max(viewport.rect.height,visible*165f+110));int node=0;for(int i=0;i<points.Length;i++)if(IsVisible(i)&&!IsEndless(i)){points[i]=new Vector2(Mathf.Sin(node*.95f-1)*content.rect.width*.30f,-content.rect.height+110+node*165f);node++;}
    // An endless node with no parent measures from (0,-110). Cards and captions are moved to match
    // the new points.
    for(int i=0;i<points.Length;i++)if(IsVisible(i)){if(IsEndless(i)){int p=RouteParent(i);Vector2 prev=p>=0?points[p]:new Vector2(0,-110);points[i]=new Vector2(prev.x>=0?-content.rect.width*.30f:content.rect.width*.30f,prev.y+35);}((RectTransform)owner.containerList[i].transform).anchoredPosition=points[i];captions[i].rectTransform.anchoredPosition=points[i]+new Vector2(0,IsEndless(i)?-108:-76);}
  }
  /// <summary>
  /// ForceUpdateCanvases makes the rect sizes current before they are read. Example: content 2090,
  /// viewport 600, so r = 1490. The bottom node at y = -1980 gives (1980-300)/1490 &gt; 1, which
  /// clamps to 1, so the position is 0, the bottom. When the content fits inside the viewport, the
  /// chart scrolls to the top.
  /// </summary>
  public void Focus(){Canvas.ForceUpdateCanvases();RefreshVisibility();for(int i=0;i<points.Length;i++)if(IsSelected(i)){float r=content.rect.height-viewport.rect.height;scroll.verticalNormalizedPosition=r>0?1-Mathf.Clamp01((-points[i].y-viewport.rect.height*.5f)/r):1;break;}Refresh();}
  /// <summary>
  /// Uses unscaled time so the chart keeps refreshing while the game is paused.
  /// </summary>
  void Update(){if(Time.unscaledTime<refreshAt)return;refreshAt=Time.unscaledTime+.1f;Refresh();}

  /// <summary>
  /// SetParent with false keeps the given local values instead of preserving world position.
  /// </summary>
  static RectTransform Box(Transform parent,string name,Vector2 pos,Vector2 size){GameObject o=new GameObject(name,typeof(RectTransform));RectTransform r=(RectTransform)o.transform;r.SetParent(parent,false);r.anchoredPosition=pos;r.sizeDelta=size;return r;}
  static void rect(Graphic g,Vector2 anchor,Vector2 pos,Vector2 size){g.rectTransform.anchorMin=g.rectTransform.anchorMax=anchor;g.rectTransform.anchoredPosition=pos;g.rectTransform.sizeDelta=size;}
  /// <summary>
  /// Labels ignore raycasts so they do not block clicks on the cards.
  /// </summary>
  static Text MakeText(Transform parent,Font font,string value,int size){Text t=Box(parent,"Chart label",Vector2.zero,new Vector2(400,40)).gameObject.AddComponent<Text>();t.font=font;t.text=value;t.fontSize=size;t.color=Color.white;t.alignment=TextAnchor.MiddleCenter;t.raycastTarget=false;return t;}
}

[RequireComponent(typeof(CanvasRenderer))]
public class StarChartRoutes : MaskableGraphic {
  public StarChartNavigation map;
  /// <summary>
  /// Adds a CanvasRenderer if one is missing before the base graphic registers.
  /// </summary>
  protected override void OnEnable(){if(!GetComponent<CanvasRenderer>())gameObject.AddComponent<CanvasRenderer>();base.OnEnable();}
  /// <summary>
  /// 180 background stars are placed from the fractional parts of i*137.137 and i*61.731. This is
  /// deterministic, so they keep their places on every rebuild. Every seventh star is thicker and
  /// brighter.
  /// </summary>
  protected override void OnPopulateMesh(VertexHelper vh){vh.Clear();if(!map||map.points==null)return;Rect r=rectTransform.rect;for(int i=0;i<180;i++){float x=Mathf.Repeat(i*137.137f,1)*r.width+r.xMin,y=Mathf.Repeat(i*61.731f,1)*r.height+r.yMin;Line(vh,new Vector2(x-1,y),new Vector2(x+1,y),i%7==0?3:1,new Color(.6f,.8f,1,i%7==0?.55f:.22f));}
    for(int i=0;i<map.points.Length;i++)if(map.IsVisible(i)){Vector2 a=map.points[i];int p=map.RouteParent(i);
      // The route runs from parent to node in 40 steps. x is eased by smoothstep while y stays
      // linear, which gives an S curve; at t = 0.25, u = 0.15625. Every third segment is skipped
      // to make dashes.
      if(p>=0){Vector2 b=map.points[p],prev=b;Color routeColor=map.IsCleared(i)?new Color(.3f,.95f,.7f,.85f):map.IsAvailable(i)?new Color(.24f,.75f,.85f,.7f):new Color(.3f,.4f,.52f,.4f);for(int s=1;s<=40;s++){float t=s/40f,u=t*t*(3-2*t);Vector2 cur=new Vector2(Mathf.Lerp(b.x,a.x,u),Mathf.Lerp(b.y,a.y,t));if(s%3!=0)Line(vh,prev,cur,2,routeColor);prev=cur;}}
      // A chevron near the midpoint points from parent toward node. Scaling dx by 1.5 tilts it,
      // and the point is pushed 6 units forward.
      if(p>=0){Vector2 b=map.points[p],dir=(new Vector2((a.x-b.x)*1.5f,a.y-b.y)).normalized,perp=new Vector2(-dir.y,dir.x),mid=(b+a)*.5f+dir*6;Color routeColor=map.IsAvailable(i)?new Color(.3f,.8f,.85f,.8f):new Color(.3f,.4f,.5f,.4f);Line(vh,mid,mid-dir*10+perp*5,2,routeColor);Line(vh,mid,mid-dir*10-perp*5,2,routeColor);}
      // The ring radius is 51, or 82 for endless levels. A selected ring adds 7 plus a ±2 pulse at
      // 3 rad/s and is drawn solid and thicker. Other rings skip every fifth of their 48 segments.
      bool selected=map.IsSelected(i),available=map.IsAvailable(i);Color c=selected?new Color(.4f,1,.88f):available?new Color(.2f,.56f,.69f,.8f):new Color(.3f,.36f,.43f,.5f);float distance=(map.IsEndless(i)?82:51)+(selected?7+Mathf.Sin(Time.unscaledTime*3)*2:0);Vector2 prevPoint=a+Vector2.right*distance;for(int s=1;s<=48;s++){float angle=s*Mathf.PI*2/48;Vector2 cur=a+new Vector2(Mathf.Cos(angle),Mathf.Sin(angle))*distance;if(selected||s%5!=0)Line(vh,prevPoint,cur,selected?2.5f:1.2f,c);prevPoint=cur;}
    }
  }
  /// <summary>
  /// Each line is a quad made of a→b offset by half the width on either side. Two triangles index
  /// the four vertices appended from currentVertCount.
  /// </summary>
  static void Line(VertexHelper vh,Vector2 a,Vector2 b,float width,Color tint){Vector2 n=new Vector2(-(b-a).y,(b-a).x).normalized*width*.5f;int i=vh.currentVertCount;vh.AddVert(a-n,tint,Vector2.zero);vh.AddVert(a+n,tint,Vector2.zero);vh.AddVert(b+n,tint,Vector2.zero);vh.AddVert(b-n,tint,Vector2.zero);vh.AddTriangle(i,i+1,i+2);vh.AddTriangle(i,i+2,i+3);}
}
