/*
 * Keeps one cloud-and-mask overlay alive across scene loads and uses it for transitions.
 * ReturnToSpace widens the mask until the screen is covered, loads the scene in a coroutine, tells
 * the music manager the player entered space, and then shrinks the mask again. Separately, CloudIn
 * starts a timed burst in which FixedUpdate spawns clouds past one edge, moves every cloud up or
 * down each physics step, and destroys the ones that have crossed the screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
/// <summary>
/// 滚动背景
/// 切换场景
/// 
/// </summary>
public class SceneChangeCanvas : MonoBehaviour {
    public static SceneChangeCanvas instance;
    public Image cloudPrefab; //用来复制生成一个云朵
    public List<Image> cloudList;     //所有云朵的集合
    public AnimationCurve curve;
    public float cloudMoveSpeed = 10;
    public float timer = 0;
    private float spawnTimer = 0;
    public bool spawning=false;
    public float spawnSpeedMax =10;
    public bool IsReloading { get; private set; }
    public bool cloudMovingUp = true;
    private int cloudIndex = 0;
    public Sprite[] cloudSprites;
    public Image mask;

    public void ReturnToSpace(string sceneName) {
        // A second request while a reload is under way is ignored; the flag is cleared only in
        // ReloadSpace's finally block.
        if (IsReloading) {
            return;
        }

        IsReloading = true;
        // The scene load starts only from the tween's completion callback, so the old scene is not
        // swapped while it is still visible.
        MaskIn(() => StartCoroutine(ReloadSpace(sceneName)));
    }

    private IEnumerator ReloadSpace(string sceneName) {
        try {
            var load = SceneManager.LoadSceneAsync(sceneName);
            if (load != null) {
                yield return load;
            }

            yield return null;

            if (BgmManager.instance) {
                BgmManager.instance.EnterSpace();
            }
        } finally {
            // This runs whether the load completed or threw, so the flag and the mask are restored
            // in both cases.
            IsReloading = false;
            MaskOut();
        }
    }

    private void Awake() {
        // A duplicate that comes in with a newly loaded scene destroys its whole object and
        // returns before DontDestroyOnLoad, so only the first instance persists.
        if(instance==null) instance = this;
        else {
            Destroy(this.gameObject);
            return;
        }
        DontDestroyOnLoad(this.gameObject);

        
    }

    private void Start()
    {
        cloudList = new List<Image>();   //记得初始化
    }

    void FixedUpdate()
    {
        foreach (Image c in cloudList)
        {//刚刚生成的远处的云，是慢慢占满画面的感觉
            
            // With cloudMoveSpeed 10, each cloud moves 0.5 world units per step times a fresh
            // random factor from 0.5 to 1.5, so 0.25 to 0.75 units, which makes the drift uneven.
            c.transform.position = c.transform.position + new Vector3(0, cloudMoveSpeed, 0)* 0.05f * Random.Range(0.5f,1.5f) * (cloudMovingUp?1:-1);

            

        }//回收云朵
        



        for (int i = 0; i < cloudList.Count; i++)
        {
            if (cloudMovingUp)
            {
                // Clouds spawn 1500 local units beyond one edge and are removed once they pass
                // 1000 on the far side.
                if (cloudList[i].transform.localPosition.y > 1000)
                {//y坐标大于1000的云朵
                    RemoveCloud(cloudList[i]);
                }
            }
            else
            {
                if (cloudList[i].transform.localPosition.y < -1000)
                {//y坐标小于-1000的云朵
                    RemoveCloud(cloudList[i]);
                }
            }

        }

        if (spawning) {//系统那边触发的进场效果
            // The timer advances a fixed 0.01 per physics step, so a burst lasts about 100 steps
            // whatever shape the curve has.
            timer += 0.01f; //计时器算过了多少秒
            float ratio = curve.Evaluate(timer);
            // The spawn rate follows the curve: with ratio 1 and spawnSpeedMax 10, spawnTimer
            // gains 0.5 per step and a cloud appears every second step, while ratio 0 spawns
            // nothing.
            spawnTimer += 0.05f * ratio * spawnSpeedMax;
            if (spawnTimer >= 1)
            {
                spawnTimer = 0;

                SpawnCloud();

            }

            if (timer >= 1)
            {
                timer = 0;
                spawning = false;
            }
        }



    }

    [ContextMenu("start spawning")]
    public void StartSpawning()
    {
        spawning = true;
        timer = 0;    //播放前，将计时器置0
        spawnTimer = 0;
    }
    [ContextMenu("spawn cloud")]
    void SpawnCloud()
    {//我创造云朵

        Image c = Instantiate(cloudPrefab, cloudPrefab.transform.parent);//我在“夜空”下创造 
        c.gameObject.SetActive(true);

        // Ten columns 240 apart, from x -1200 to 960; cloud 5 sits at x 0. Clouds start 1500
        // below when moving up, above when moving down.
        c.transform.localPosition = new Vector3(Mathf.Lerp(-1200, 1200, cloudIndex/10.0f), 1500 * (cloudMovingUp?-1:1), 0);  //初始化云朵的位置

        cloudList.Add(c);    //专门的List保存所有的云朵

        c.sprite = cloudSprites[Random.Range(0, cloudSprites.Length)];  
        //随机选择一张云的图片
        
        cloudIndex ++;
        if(cloudIndex>=10){
            cloudIndex = 0;
        }
    }


    void RemoveCloud(Image cloud)
    {//删除长出画面的云朵
        cloudList.Remove(cloud);
        Destroy(cloud.gameObject);
    }

    public void CloudIn(bool movingUp)
    {
        cloudMovingUp = movingUp;
        StartSpawning();
    }

    public void MaskIn()
    {
        MaskIn(null);
    }

    public void MaskIn(System.Action covered) {
        // Cancels a pending delayed MaskOut so that it cannot uncover the screen while this cover
        // is running.
        CancelInvoke("MaskOut");

        var rect = mask.rectTransform;
        rect.DOKill();
        mask.gameObject.SetActive(true);
        mask.raycastTarget = true;
        // SetUpdate(true) keeps the tween running when the time scale is 0, and SetLink kills it
        // if this object is destroyed.
        rect.DOSizeDelta(new Vector2(4000, 2000), 0.16f)
        .SetEase(Ease.OutCubic)
        .SetUpdate(true)
        .SetLink(gameObject)
        .OnComplete(() => covered?.Invoke());
    }

    public void MaskOut()
    {
        CancelInvoke("MaskOut");
        var rect = mask.rectTransform;
        rect.DOKill();
        rect.DOSizeDelta(new Vector2(0, 2000), 0.2f)
        .SetEase(Ease.OutCubic)
        .SetUpdate(true)
        .SetLink(gameObject)
        .OnComplete(() => {
            if (mask) {
                mask.raycastTarget = false;
                mask.gameObject.SetActive(false);
            }
        });
    }

    public void MaskOutDelay() {
        Invoke("MaskOut", 0.5f);
    }

}
