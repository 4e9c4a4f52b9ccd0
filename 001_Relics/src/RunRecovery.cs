/*
 * Provides a short landing-dust effect, a scarecrow decoy that pulls monsters away from the base,
 * and run recovery that checkpoints an endless run to disk before each wave. BeginLevel opens a
 * session id in the store and CaptureBeforeWave saves a validated snapshot wrapped in a
 * checksummed Record. Load and QueueResume read that record back and ask EndlessCheckpoint to
 * resume, and Discard or EndRun close the session. RunRecoveryStore keeps the record, its .bak
 * copy, a .session file and a .moon-used marker beside one profile-specific path, and writes each
 * one through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using Outpost4.Relics;

    /// <summary>
    /// A 0.6-second effect: a ring that widens and flattens, plus eight puffs that spread out and
    /// fade. It stops advancing while the game is paused and destroys itself when done.
    /// </summary>
    public sealed class RelicLandingDust:MonoBehaviour
    {
        const float Lifetime=.6f;
        /// <summary>
        /// puffs and directions share indices: directions[i] is where puffs[i] ends up once the
        /// animation finishes.
        /// </summary>
        readonly SpriteRenderer[] puffs=new SpriteRenderer[8];
        readonly Vector3[] directions=new Vector3[8];
        SpriteRenderer ring;
        float elapsed;
        /// <summary>
        /// Spawns nothing when there is no SpriteManager or no circle fill sprite. It draws frame 0
        /// straight away so the shapes are sized before the first Update.
        /// </summary>
        public static void Spawn(Vector3 ground,SpriteRenderer monsterSprite)
        {
            if(!SpriteManager.instance||!SpriteManager.instance.circleBgSprite)return;
            var created=new GameObject("Gravity switch landing"){transform={position=ground}};
            var dust=created.AddComponent<RelicLandingDust>();
            // Draws one sorting order above the monster's sprite, on the same layer. With no
            // sprite it uses order 12 on layer 0.
            int order=monsterSprite?monsterSprite.sortingOrder+1:12;
            int layer=monsterSprite?monsterSprite.sortingLayerID:0;
            dust.ring=dust.Shape("Landing shockwave",SpriteManager.instance.circleOutLineSprite,order,layer);
            for(int i=0;i<dust.puffs.Length;i++)
            {
                dust.puffs[i]=dust.Shape("Landing dust",SpriteManager.instance.circleBgSprite,order,layer);
                // Even indices go left and odd ones go right, each pair further out by 0.16, and
                // heights cycle through three values. For example, i=5 gives x=.5+.16*2=.82 and
                // y=.13+.05*2=.23.
                float side=i%2==0?-1:1;
                dust.directions[i]=new Vector3(side*(.5f+.16f*(i/2)),.13f+.05f*(i%3),0);
            }
            dust.Draw(0);
        }
        SpriteRenderer Shape(string name,Sprite sprite,int order,int layer)
        {
            // A missing sprite gives null, and Draw skips null shapes.
            if(!sprite)return null;
            var obj=new GameObject(name);obj.transform.SetParent(transform,false);
            var renderer=obj.AddComponent<SpriteRenderer>();renderer.sprite=sprite;
            renderer.sortingOrder=order;renderer.sortingLayerID=layer;return renderer;
        }
        /// <summary>
        /// Scales the sprite so its world size becomes width by height whatever its native bounds
        /// are. The .001 floor keeps the divisor above zero.
        /// </summary>
        static void Size(SpriteRenderer renderer,float width,float height)
        {var bounds=renderer.sprite.bounds.size;renderer.transform.localScale=new Vector3(width/Mathf.Max(.001f,bounds.x),height/Mathf.Max(.001f,bounds.y),1);}
        void Update()
        {
            if(GameManager.instance&&GameManager.instance.paused)return;
            elapsed+=Time.deltaTime;
            if(elapsed>=Lifetime){Destroy(gameObject);return;}
            Draw(elapsed/Lifetime);
        }
        void Draw(float t)
        {
            // Ease-out cubic: at t=.5 it gives .875, so most of the spread happens early.
            float eased=1-Mathf.Pow(1-t,3);
            if(ring)
            {
                // The ring grows from .3 by .08 to 2.3 by .42 units while its alpha falls linearly
                // from .65.
                Size(ring,Mathf.Lerp(.3f,2.3f,eased),Mathf.Lerp(.08f,.42f,eased));
                ring.color=new Color(.73f,.65f,.52f,(1-t)*.65f);
            }
            for(int i=0;i<puffs.Length;i++)
            {
                if(!puffs[i])continue;
                puffs[i].transform.localPosition=directions[i]*eased;
                float width=Mathf.Lerp(.08f,.32f+i%3*.06f,eased);
                Size(puffs[i],width,width*.65f);
                // Puff alpha falls quadratically, so at t=.5 it is .25*.65=.1625.
                puffs[i].color=new Color(.65f,.59f,.49f,(1-t)*(1-t)*.65f);
            }
        }
    }

/// <summary>
/// A decoy built from tinted circle sprites beside the base that monsters attack instead. Its
/// health is mirrored into its owning relic's timers and counters so it can be rebuilt later.
/// </summary>
public sealed class ScarecrowDecoy:MonoBehaviour
{
    /// <summary>
    /// Shared by every decoy. Entries are added in Ensure and removed in OnDestroy.
    /// </summary>
    static readonly List<ScarecrowDecoy> all=new List<ScarecrowDecoy>();
    RelicInstance owner;public float health;float maximumHealth;Transform healthBar;
    /// <summary>
    /// For a temporary relic, ownership holds only while it is the manager's current copy.
    /// Otherwise it holds only while it is the modular relic registered for its data.
    /// </summary>
    bool Owned=>RelicManager.instance&&(owner.IsTemporary?RelicManager.instance.IsCurrentCopy(owner):RelicManager.instance.GetModularRelic(owner.Data)==owner);
    public static ScarecrowDecoy Find(RelicInstance relic)=>all.Find(d=>d&&d.owner==relic&&d.health>0);
    /// <summary>
    /// The counter "scarecrowSpawned" set to 2 means the decoy was killed and is never rebuilt. Set
    /// to 1, it means a decoy was spawned. In those cases, or with no base, any live decoy
    /// (possibly null) is returned unchanged.
    /// </summary>
    public static ScarecrowDecoy Ensure(RelicInstance relic,float healthFraction)
    {
        var existing=Find(relic);if(existing||relic.GetCounter("scarecrowSpawned")==2||!TheBase.instance)return existing;
        // A counter already at 1 with no live decoy means the old one was removed, so it is
        // rebuilt from the stored timers.
        bool restored=relic.GetCounter("scarecrowSpawned")==1;relic.SetCounter("scarecrowSpawned",1);
        // Placed 1.4 units right of the base at a fixed height of -3.5.
        var created=new GameObject("Scarecrow decoy"){transform={position=new Vector3(TheBase.instance.transform.position.x+1.4f,
            -3.5f,0)}};
        var decoy=created.AddComponent<ScarecrowDecoy>();decoy.owner=relic;
        // A fresh decoy gets base lifeMax times healthFraction, at least 1, so lifeMax 20 with .25
        // gives 5. A rebuilt decoy reuses the stored maximum.
        decoy.maximumHealth=restored?Mathf.Max(1,relic.GetTimer("scarecrowMaxHealth")):Mathf.Max(1,TheBase.instance.lifeMax*healthFraction);
        // Restored health is clamped to at least .01, so a rebuilt decoy never starts dead.
        decoy.health=restored?Mathf.Clamp(relic.GetTimer("scarecrowHealth"),.01f,decoy.maximumHealth):decoy.maximumHealth;
        // Written back at once so a later rebuild sees the same values.
        relic.SetTimer("scarecrowMaxHealth",decoy.maximumHealth);relic.SetTimer("scarecrowHealth",decoy.health);
        decoy.Part("Stake",new Vector2(0,.45f),new Vector2(.1f,1.2f),new Color(.43f,.25f,.12f));
        decoy.Part("Arms",new Vector2(0,.95f),new Vector2(1.1f,.12f),new Color(.7f,.48f,.22f));
        decoy.Part("Shirt",new Vector2(0,.85f),new Vector2(.48f,.65f),new Color(.65f,.3f,.12f));
        decoy.Part("Straw head",new Vector2(0,1.4f),new Vector2(.48f,.46f),new Color(.9f,.71f,.36f));
        decoy.Part("Hat",new Vector2(0,1.62f),new Vector2(.7f,.16f),new Color(.5f,.32f,.13f));
        decoy.Part("Eye L",new Vector2(-.09f,1.43f),new Vector2(.055f,.06f),Color.black);
        decoy.Part("Eye R",new Vector2(.09f,1.43f),new Vector2(.055f,.06f),Color.black);
        // The health bar starts .75 units wide, and Hit shrinks it.
        decoy.healthBar=decoy.Part("Health",new Vector2(0,1.9f),new Vector2(.75f,.06f),new Color(.4f,.9f,.5f)).transform;
        all.Add(decoy);return decoy;
    }
    /// <summary>
    /// Adds a child circle sprite at sorting order 14, scaled to the given world size. It relies on
    /// SpriteManager.instance and its circleBgSprite being present.
    /// </summary>
    SpriteRenderer Part(string name,Vector2 position,Vector2 size,Color color)
    {
        var child=new GameObject(name);child.transform.SetParent(transform,false);child.transform.localPosition=position;
        var renderer=child.AddComponent<SpriteRenderer>();renderer.sprite=SpriteManager.instance.circleBgSprite;
        renderer.color=color;renderer.sortingOrder=14;var bounds=renderer.sprite.bounds.size;
        child.transform.localScale=new Vector3(size.x/bounds.x,size.y/bounds.y,1);return renderer;
    }
    public void Hit(float damage)
    {
        // Negative damage counts as zero and health stops at zero. The new health is stored on the
        // owner each hit.
        health=Mathf.Max(0,health-Mathf.Max(0,damage));owner.SetTimer("scarecrowHealth",health);
        // Bar width is .75 times health over maximum in world units, so 3 of 5 health gives .45.
        if(healthBar)healthBar.localScale=new Vector3(.75f/SpriteManager.instance.circleBgSprite.bounds.size.x*health/maximumHealth,
            healthBar.localScale.y,healthBar.localScale.z);
        // At zero the counter becomes 2, so Ensure never rebuilds it, and scarecrowReward is
        // reset.
        if(health<=0){owner.SetCounter("scarecrowSpawned",2);
            owner.SetCounter("scarecrowReward",0);Destroy(gameObject);}
    }
    /// <summary>
    /// Chooses the nearest owned, living decoy by squared distance. Returns true when the monster
    /// is now busy with a decoy and false when it should fall back to its normal behaviour.
    /// </summary>
    public static bool Handle(Monster monster)
    {
        if(monster.dead||!TheBase.instance)return false;
        ScarecrowDecoy target=null;float best=float.MaxValue;
        foreach(var candidate in all)
        {
            if(!candidate||!candidate.Owned||candidate.health<=0)continue;
            float distance=(monster.transform.position-candidate.transform.position).sqrMagnitude;
            if(distance<best){target=candidate;best=distance;}
        }
        if(!target)
        {
            // With no decoy left, a monster that was attacking one goes back to Walking and its
            // attack animation is cleared.
            if(monster.attackingScarecrow)
            {
                monster.attackingScarecrow=false;monster.scarecrowTarget=null;
                monster.thisMonsterState=Monster.MonsterState.Walking;
                if(monster.animator)monster.animator.SetBool("attacking",false);
            }
            return false;
        }
        monster.scarecrowTarget=target;monster.attackingScarecrow=true;
        // A decoy takes priority over any nut target.
        monster.attackingNut=false;monster.nutTarget=null;
        // Flying monsters aim one unit above the decoy.
        var destination=target.transform.position+(monster.thisMonsterType==Monster.MonsterType.Flying?Vector3.up:Vector3.zero);
        // Walkers measure only horizontal distance, while others use full distance. The reach is
        // attackRange but at least .7, so attackRange .3 still strikes from .7.
        bool ready=(monster.thisMonsterType==Monster.MonsterType.Walker
            ?Mathf.Abs(monster.transform.position.x-destination.x)
            :Vector3.Distance(monster.transform.position,destination))<=Mathf.Max(.7f,monster.attackRange);
        monster.thisMonsterState=ready?Monster.MonsterState.Attacking:Monster.MonsterState.Walking;
        if(monster.animator){monster.animator.SetBool("attacking",ready);monster.animator.SetFloat("attackingSpeed",monster.attackSpeed);}
        if(!ready)monster.WalkingToPos(destination);
        return true;
    }
    /// <summary>
    /// Removed once the game leaves Playing or the relic stops being current. Its counter stays at
    /// 1, so Ensure can rebuild it from the stored health.
    /// </summary>
    void Update(){if(!GameManager.instance||GameManager.instance.thisGamePlayingState!=GameManager.GamePlayingState.Playing||!Owned)Destroy(gameObject);}
    void OnDestroy(){all.Remove(this);}
}
    /// <summary>
    /// Static front for run recovery. Its state is per profile and is cleared again whenever the
    /// profile changes.
    /// </summary>
    public static class RunRecovery
    {
        static RunRecoveryStore store;
        /// <summary>
        /// activeSession is the session this run writes to; when it is null or empty,
        /// CaptureBeforeWave does nothing.
        /// </summary>
        static string profile, activeSession;
        /// <summary>
        /// Makes Load read the disk at most once per profile.
        /// </summary>
        static bool loaded;
        /// <summary>
        /// Set from the moment a resume is queued until CompleteRestore, RestoreFailed or Discard.
        /// </summary>
        public static bool Requested{get;private set;}
        public static EndlessCheckpoint.Snapshot Available{get;private set;}
        public static bool UsedBackup{get;private set;}
        public static string LastError{get;private set;}
        /// <summary>
        /// Runs at subsystem registration so static state from an earlier play session is cleared.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]static void Reset(){store=null;activeSession=null;profile=null;Requested=loaded=false;Available=null;LastError=null;}
        /// <summary>
        /// Gives the save file a permanent profile id on first use and saves it. A -local or
        /// -release suffix keeps the two save modes in separate files. The store is rebuilt only
        /// when that profile name changes.
        /// </summary>
        static void Initialize()
        {
            var file=GameFileManager.instance.currentGameFile;
            if(string.IsNullOrEmpty(file.recoveryProfileId))
            {file.recoveryProfileId=Guid.NewGuid().ToString("N");GameFileManager.instance.SaveGameFile();PlayerPrefs.Save();}
            string next=file.recoveryProfileId+(DebugManager.useLocalSaveFile?"-local":"-release");
            if(store!=null&&profile==next)return;profile=next;loaded=false;Available=null;activeSession=null;
            store=new RunRecoveryStore(Path.Combine(Application.persistentDataPath,"RunRecovery",next+".json"));
        }
        /// <summary>
        /// Uppercase hex of SHA-256 over the UTF-8 payload, 64 characters.
        /// </summary>
        static string Hash(string payload){using(var sha=SHA256.Create())return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(payload))).Replace("-","");}
        /// <summary>
        /// A record from another session or profile, another schema, with an empty payload or with
        /// a mismatched hash is refused, so Read falls back to the .bak copy.
        /// </summary>
        public static bool ValidRecord(string session,string expectedProfile,Record record)
            =>record!=null&&record.schema==1&&record.session==session&&record.profile==expectedProfile&&
              !string.IsNullOrEmpty(record.payload)&&record.checksum==Hash(record.payload);
        public static void Load()
        {
            if(!GameFileManager.instance||TrainingRange.IsActive)return;
            try
            {
                Initialize();if(loaded)return;loaded=true;
                bool backup;
                // A candidate is accepted only if the record and its snapshot both pass. On
                // success this sets Available and activeSession and loads moon history along with
                // whether the rewind was already spent. Any exception rejects the candidate.
                store.Read((session,json)=>{try{var record=JsonUtility.FromJson<Record>(json);if(!ValidRecord(session,profile,record))return false;
                    var snapshot=JsonUtility.FromJson<EndlessCheckpoint.Snapshot>(record.payload);EndlessCheckpoint.ValidateRunSnapshot(snapshot);
                    Available=snapshot;activeSession=session;MoonlightRewind.LoadHistory(record.moonHistory,store.MoonUsed(session));return true;}
                    catch(Exception error){LastError=error.Message;return false;}},out backup);
                // True when the .bak copy was the one accepted.
                UsedBackup=backup;
            }
            catch(Exception error){LastError=error.Message;Debug.LogWarning("Run recovery read failed: "+error.Message);}
        }
        public static bool QueueResume()
        {
            Load();
            if(Available==null)return false;
            try
            {
                // Resumes into the store's current session. A missing or "closed" session fails
                // the N-format GUID check and is cancelled in catch.
                EndlessCheckpoint.RequestAutomaticResume(Available);activeSession=store.Session;
                if(!Guid.TryParseExact(activeSession,"N",out _))throw new IOException("Recovery session is closed");
                var game=GameManager.instance;game.SetPlanetIndex(Available.planet);
                // Makes the level panel show the planet just set.
                if(game.titleCanvas.levelChoosePanel)game.titleCanvas.levelChoosePanel.currentLevelData=game.currentPlanetDataSO;
                Requested=true;LastError=null;return true;
            }
            catch(Exception error){EndlessCheckpoint.CancelAutomaticResume();LastError=error.Message;return false;}
        }
        /// <summary>
        /// Excludes the training range and planets flagged
        /// leavePlanetWithBaseDestroyedStoryAnimation, and requires planet data.
        /// </summary>
        static bool SupportedRun=>!TrainingRange.IsActive&&GameManager.instance&&GameManager.instance.currentPlanetDataSO
            &&!GameManager.instance.currentPlanetDataSO.leavePlanetWithBaseDestroyedStoryAnimation;
        public static void BeginLevel()
        {
            if(!SupportedRun)return;
            // With a resume pending, the existing session is kept so the restored run keeps
            // writing the same file. Otherwise a new session id makes any older record fail
            // ValidRecord.
            try{Initialize();if(Requested)return;activeSession=store.Begin();Available=null;loaded=true;LastError=null;MoonlightRewind.NewRun();}
            catch(Exception error){activeSession=null;LastError=error.Message;Debug.LogWarning("Run recovery start failed: "+error.Message);}
        }
        public static void CaptureBeforeWave()
        {
            if(!SupportedRun||string.IsNullOrEmpty(activeSession))return;
            try
            {
                // The snapshot is validated before saving, so a bad snapshot never replaces the
                // last good record.
                var snapshot=EndlessCheckpoint.CaptureRunSnapshot();EndlessCheckpoint.ValidateRunSnapshot(snapshot);
                MoonlightRewind.Remember(snapshot);
                string payload=JsonUtility.ToJson(snapshot);
                var record=new Record{session=activeSession,profile=profile,version=Application.version,payload=payload,
                    checksum=Hash(payload),moonHistory=MoonlightRewind.History};
                // The previous record becomes .bak. Save throws if the store's session changed,
                // and catch absorbs it.
                store.Save(activeSession,JsonUtility.ToJson(record));Available=snapshot;LastError=null;
            }
            catch(Exception error){LastError=error.Message;Debug.LogWarning("Run recovery save failed: "+error.Message);}
        }
        public static void CompleteRestore()=>Requested=false;
        /// <summary>
        /// Allowed once per session, because the .moon-used marker holds that session's id. The
        /// marker is written before the record, so a failed save still uses up the rewind. This
        /// record sets no moonHistory.
        /// </summary>
        public static bool QueueMoonRewind(EndlessCheckpoint.Snapshot target)
        {
            try
            {
                Initialize();
                if(string.IsNullOrEmpty(activeSession)||store.MoonUsed(activeSession))return false;
                EndlessCheckpoint.ValidateRunSnapshot(target);
                string payload=JsonUtility.ToJson(target);
                var record=new Record{session=activeSession,profile=profile,version=Application.version,payload=payload,
                    checksum=Hash(payload)};
                store.MarkMoonUsed(activeSession);MoonlightRewind.MarkUsed();
                store.Save(activeSession,JsonUtility.ToJson(record));Available=target;
                EndlessCheckpoint.RequestAutomaticResume(target);Requested=true;LastError=null;return true;
            }
            catch(Exception error){LastError=error.Message;Debug.LogError("Moonlight rewind failed: "+error);return false;}
        }
        /// <summary>
        /// Leaves the files as they are. Clearing activeSession stops further captures this run.
        /// </summary>
        public static void RestoreFailed(Exception error)
        {Requested=false;LastError=error.Message;activeSession=null;EndlessCheckpoint.CancelAutomaticResume();Debug.LogError("Run recovery failed; keeping the saved checkpoint: "+error);}
        public static bool Discard()
        {
            // Writing "closed" as the session makes the saved record fail ValidRecord. loaded
            // stays true, so nothing is re-read.
            try{Initialize();store.Close();Available=null;activeSession=null;Requested=false;loaded=true;EndlessCheckpoint.CancelAutomaticResume();return true;}
            catch(Exception error){LastError=error.Message;Debug.LogWarning("Run recovery close failed: "+error.Message);return false;}
        }
        public static void EndRun(){if(!TrainingRange.IsActive&&!string.IsNullOrEmpty(activeSession))Discard();}

        /// <summary>
        /// Only schema 1 is accepted by ValidRecord.
        /// </summary>
        [Serializable] public sealed class Record{public int schema=1;public string session,profile,version,payload,checksum;public List<EndlessCheckpoint.Snapshot> moonHistory;}
    }
    /// <summary>
    /// All files sit beside one path: the record, .bak, .session, .moon-used and a .tmp used while
    /// writing.
    /// </summary>
    public sealed class RunRecoveryStore
    {
        readonly string path;
        public RunRecoveryStore(string path){this.path=path;}
        /// <summary>
        /// Empty when no session file exists.
        /// </summary>
        public string Session=>File.Exists(path+".session")?File.ReadAllText(path+".session").Trim():"";
        public bool MoonUsed(string session)=>File.Exists(path+".moon-used")&&File.ReadAllText(path+".moon-used").Trim()==session;
        public void MarkMoonUsed(string session)
        {
            // Refuses to mark when the store has moved to another session.
            if(Session!=session)throw new IOException("Recovery session changed");
            WriteAtomic(path+".moon-used",session,false);
        }
        public string Begin()
        {
            // A new 32-hex-digit id. The session file keeps no backup.
            string session=Guid.NewGuid().ToString("N");WriteAtomic(path+".session",session,false);return session;
        }
        public void Save(string session,string content)
        {
            // Only the current session may save, so a closed or replaced session cannot overwrite
            // the record.
            if(string.IsNullOrEmpty(session)||Session!=session)throw new IOException("Recovery session changed");
            WriteAtomic(path,content,true);
        }
        public string Read(Func<string,string,bool> validate,out bool backup)
        {
            // Offers nothing unless the session file holds an N-format GUID, so "closed" or empty
            // yields null.
            backup=false;string session=Session;if(!Guid.TryParseExact(session,"N",out _))return null;
            // The main file is tried first, then .bak, and the first one the callback accepts is
            // returned.
            foreach(string candidate in new[]{path,path+".bak"})
            {
                if(!File.Exists(candidate))continue;
                try
                {
                    string json=File.ReadAllText(candidate);if(!validate(session,json))continue;
                    backup=candidate!=path;return json;
                }
                catch(IOException){}catch(UnauthorizedAccessException){}
            }
            return null;
        }
        public void Close(){WriteAtomic(path+".session","closed",false);}
        /// <summary>
        /// Writes UTF-8 without BOM to .tmp and flushes it to disk, then swaps it into place.
        /// File.Replace is used when the destination exists, moving the old content to .bak if
        /// requested; otherwise it is a plain move. An interrupted write leaves the destination
        /// untouched.
        /// </summary>
        public static void WriteAtomic(string destination,string content,bool backup)
        {
        Directory.CreateDirectory(Path.GetDirectoryName(destination));
        string temporary=destination+".tmp";byte[] data=new UTF8Encoding(false).GetBytes(content);
        using(var stream=new FileStream(temporary,FileMode.Create,FileAccess.Write,FileShare.None))
        {stream.Write(data,0,data.Length);stream.Flush(true);}
            if(File.Exists(destination)){File.Replace(temporary,destination,backup?destination+".bak":null);return;}
            File.Move(temporary,destination);
        }
    }
