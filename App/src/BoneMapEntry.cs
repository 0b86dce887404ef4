/*
 * Describes one source bone's mapping: the source bone name, a target bone name, and enabled and
 * smoothing flags, all fixed at construction. It also holds an observable list of BoneMapTarget
 * items, each with its own bone name and non-negative swing and twist weights. Targets enter the
 * list only through AddTarget. OnTargetsChanged forwards every add, remove or clear on that list
 * to the listeners registered with AddChangedListener, with the entry as sender. A target whose
 * BoneName is set to "" removes itself from its owner while the owner holds more than one target.
 * Both listener lists are updated with compare-exchange retry loops rather than locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

/// <summary>
/// ドナージョイントに割り当てるターゲットジョイント情報をコレクションで保持する。
/// </summary>
public sealed class BoneMapEntry
{
    /// <summary>
    /// ドナージョイント名。
    /// </summary>
    private readonly string sourceBone;

    /// <summary>
    /// ターゲットボーン名。
    /// </summary>
    private readonly string targetBoneName;

    /// <summary>
    /// 有効であるか。
    /// </summary>
    private readonly bool enabled;

    /// <summary>
    /// スムージングを行うか。
    /// </summary>
    private readonly bool smoothed;

    /// <summary>
    /// ターゲットジョイント情報のコレクション。
    /// </summary>
    private readonly ObservableCollection<BoneMapTarget> targets = new ObservableCollection<BoneMapTarget>();

    /// <summary>
    /// コレクションの変化を通知するハンドラー。
    /// </summary>
    private NotifyCollectionChangedEventHandler changed;

    /// <summary>
    /// コンストラクター。
    /// </summary>
    public BoneMapEntry(string sourceBone, string targetBoneName, bool enabled = true, bool smoothed = true)
    {
        // A null or empty name is rejected with ArgumentOutOfRangeException, not
        // ArgumentNullException; targetBoneName gets no check and may be null or empty.
        if (string.IsNullOrEmpty(sourceBone))
        {
            throw new ArgumentOutOfRangeException("sourceBone");
        }

        this.sourceBone = sourceBone;
        this.targetBoneName = targetBoneName;
        this.enabled = enabled;
        this.smoothed = smoothed;

        // Subscribing here, before any target exists, lets OnTargetsChanged see every later
        // change, including the first AddTarget.
        this.targets.CollectionChanged += this.OnTargetsChanged;
    }

    /// <summary>
    /// ドナージョイント名。
    /// </summary>
    /// <remarks>
    /// ドナージョイント名は新規に作成した後に変更することはできない。
    /// </remarks>
    public string SourceBone
    {
        get
        {
            return this.sourceBone;
        }
    }

    /// <summary>
    /// ターゲットボーン名を取得する。
    /// </summary>
    public string GetTargetBoneName()
    {
        return this.targetBoneName;
    }

    /// <summary>
    /// このドナージョイントの情報を割り当てるターゲットジョイント情報。
    /// </summary>
    /// <remarks>
    /// 1 つのドナージョイント情報に複数のターゲットジョイント情報を割り当てることができる。
    /// </remarks>
    public IReadOnlyList<BoneMapTarget> Targets
    {
        get
        {
            // Returns the live collection, so a reader holding this list sees later adds and
            // removals made through AddTarget, RemoveTarget and ClearTargets.
            return this.targets;
        }
    }

    /// <summary>
    /// 有効であるかを取得する。
    /// </summary>
    public bool Enabled
    {
        get
        {
            return this.enabled;
        }
    }

    /// <summary>
    /// スムージングを行うかを取得する。
    /// </summary>
    public bool GetSmoothed()
    {
        return this.smoothed;
    }

    /// <summary>
    /// このドナージョイントに割り当てられているすべてのターゲットジョイント情報を削除する。
    /// </summary>
    public void ClearTargets()
    {
        // ObservableCollection.Clear raises one Reset notification, so listeners get no per-item
        // Remove events and no list of the removed targets.
        this.targets.Clear();
    }

    /// <summary>
    /// 指定したターゲットジョイント情報を割り当てる。
    /// </summary>
    /// <param name="配置処理"> ターゲットジョイント情報配置時の処理。 </param>
    public void AddTarget(Action<BoneMapTarget> 配置処理)
    {
        // The new target is bound to this entry but not yet in the list; its constructor has
        // already set BoneName to "" and both weights to 1.0.
        var 新情報 = new BoneMapTarget(this);

        // 新しいターゲットジョイント情報開始時の処理を実行する。
        if (null != 配置処理)
        {
            // The callback runs before insertion, so the Add notification carries a fully set-up
            // target; if the callback throws, nothing is added.
            配置処理(新情報);
        }

        this.targets.Add(新情報);
    }

    /// <summary>
    /// このドナージョイントに割り当てられているすべてのターゲットジョイント情報から、指定したターゲットジョイント情報を削除する。
    /// </summary>
    /// <param name="情報"> ターゲットジョイント情報。 </param>
    /// <returns>
    /// 削除できた場合は true、削除できなかった場合は false を返す。
    /// </returns>
    public bool RemoveTarget(BoneMapTarget 情報)
    {
        // Returns false with no notification when the target is not in this entry's list, for
        // example one already removed or owned by another entry.
        return this.targets.Remove(情報);
    }

    /// <summary>
    /// コレクションが変化した場合 (追加・削除・変更) に通知を受けるハンドラーを追加する。
    /// </summary>
    public void AddChangedListener(NotifyCollectionChangedEventHandler listener)
    {
        // Delegates are immutable, so each try builds a new combined list from the observed value.
        // CompareExchange installs it only if the field still holds that value; if another thread
        // changed it meanwhile, the loop retries with the value it found. Adding the same listener
        // twice makes it run twice per change.
        var handler = this.changed;
        NotifyCollectionChangedEventHandler 期待値;

        do
        {
            期待値 = handler;
            NotifyCollectionChangedEventHandler 新としての値 = (NotifyCollectionChangedEventHandler)Delegate.Combine(期待値, listener);
            handler = System.Threading.Interlocked.CompareExchange(ref this.changed, 新としての値, 期待値);
        }
        while (handler != 期待値);
    }

    /// <summary>
    /// コレクションが変化した場合に通知を受けるハンドラーを削除する。
    /// </summary>
    public void RemoveChangedListener(NotifyCollectionChangedEventHandler listener)
    {
        var handler = this.changed;
        NotifyCollectionChangedEventHandler 期待値;

        do
        {
            期待値 = handler;
            // Delegate.Remove drops the last matching occurrence of listener; removing one that is
            // not registered leaves the list as it was.
            NotifyCollectionChangedEventHandler 新としての値 = (NotifyCollectionChangedEventHandler)Delegate.Remove(期待値, listener);
            handler = System.Threading.Interlocked.CompareExchange(ref this.changed, 新としての値, 期待値);
        }
        while (handler != 期待値);
    }

    /// <summary>
    /// ターゲットジョイント情報のコレクションが変化した場合に、その変化を通知する。
    /// </summary>
    private void OnTargetsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Reading the field once into a local means a listener removed on another thread between
        // the null check and the call cannot turn the call into a null invocation.
        var handler = this.changed;
        if (null == handler)
        {
            return;
        }

        // The collection's event arguments are passed on unchanged, but the sender becomes this
        // entry, so listeners can tell which entry changed.
        handler(this, e);
    }

    /// <summary>
    /// ターゲットジョイント情報。
    /// </summary>
    public sealed class BoneMapTarget : INotifyPropertyChanged
    {
        /// <summary>
        /// 所有しているドナージョイント情報。
        /// </summary>
        private readonly BoneMapEntry owner;

        /// <summary>
        /// ターゲットジョイント名。
        /// </summary>
        private string boneName;

        /// <summary>
        /// プロパティ変更の通知先。
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// スイング回転補正親和性。
        /// </summary>
        private float swingWeight = 1.0f;

        /// <summary>
        /// ツイスト回転補正親和性。
        /// </summary>
        private float twistWeight = 1.0f;

        /// <summary>
        /// コンストラクター。
        /// </summary>
        public BoneMapTarget(BoneMapEntry owner)
        {
            // The owner must be non-null, because the BoneName assignment below reads
            // OwnerItem.Targets when the name becomes "". Since boneName starts null, assigning ""
            // counts as a change and goes through the setter's full path.
            this.owner = owner;
            this.BoneName = "";
        }

        /// <summary>
        /// このターゲットジョイントを所有しているドナージョイント情報。
        /// </summary>
        public BoneMapEntry OwnerItem
        {
            get
            {
                return this.owner;
            }
        }

        /// <summary>
        /// ポーズ合致でのターゲットジョイント名。
        /// </summary>
        public string BoneName
        {
            get
            {
                return this.boneName;
            }

            set
            {
                // Assigning the current value does nothing and raises no event; null always
                // throws, since the name is never null after construction.
                if (value != this.boneName)
                {
                    if (null == value)
                    {
                        throw new ArgumentNullException("value");
                    }

                    // The name is stored before any removal, so a target dropped from its owner
                    // below keeps "" as its name.
                    this.boneName = value;

                    // ターゲットジョイント名が "" に変化し、他にもターゲットジョイント情報がある場合は、この情報を削除する
                    if ("" == value)
                    {
                        if (this.OwnerItem.Targets.Count > 1)
                        {
                            // Example: the owner holds [A, B] and A.BoneName is set to "". A is
                            // removed, the owner's listeners get a Remove notification, and A
                            // raises no PropertyChanged. With only [A], A keeps "" and raises
                            // PropertyChanged instead.
                            this.OwnerItem.RemoveTarget(this);
                            return;
                        }
                    }

                    cytaRia.DelegateHelper.RaiseEvent(this, this.propertyChanged, "BoneName");
                }
            }
        }

        /// <summary>
        /// 動的ポーズ合致でのスイング回転補正親和性。
        /// </summary>
        public float SwingWeight
        {
            get
            {
                return this.swingWeight;
            }

            set
            {
                if (value != this.swingWeight)
                {
                    // Zero is allowed; only negative values throw, and the stored weight is left
                    // unchanged when they do.
                    if (value < 0.0f)
                    {
                        throw new ArgumentOutOfRangeException("value");
                    }

                    this.swingWeight = value;
                    cytaRia.DelegateHelper.RaiseEvent(this, this.propertyChanged, "SwingWeight");
                }
            }
        }

        /// <summary>
        /// 動的ポーズ合致でのツイスト回転補正親和性。
        /// </summary>
        public float TwistWeight
        {
            get
            {
                return this.twistWeight;
            }

            set
            {
                if (value != this.twistWeight)
                {
                    if (value < 0.0f)
                    {
                        throw new ArgumentOutOfRangeException("value");
                    }

                    this.twistWeight = value;
                    cytaRia.DelegateHelper.RaiseEvent(this, this.propertyChanged, "TwistWeight");
                }
            }
        }

        /// <summary>
        /// プロパティの値を変更した際に発生するイベント。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Uses the same compare-exchange retry as AddChangedListener, so concurrent
                // subscriptions from several threads are not lost.
                var handler = this.propertyChanged;
                PropertyChangedEventHandler 期待値;

                do
                {
                    期待値 = handler;
                    PropertyChangedEventHandler 新としての値 = (PropertyChangedEventHandler)Delegate.Combine(期待値, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, 新としての値, 期待値);
                }
                while (handler != 期待値);
            }

            remove
            {
                var handler = this.propertyChanged;
                PropertyChangedEventHandler 期待値;

                do
                {
                    期待値 = handler;
                    PropertyChangedEventHandler 新としての値 = (PropertyChangedEventHandler)Delegate.Remove(期待値, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, 新としての値, 期待値);
                }
                while (handler != 期待値);
            }
        }
    }
}
