/// <summary>
/// Holds thirty-three bone slots and checks each one against the bone kind set for its position.
/// Validate turns the slots into an array with ToArray, then walks the shared static SlotKinds
/// table in the same order, so slot k is checked against SlotKinds[k]. An empty slot is judged by
/// IsOptional and a filled slot by AreCompatible. The first mismatch stops validation with an
/// ArgumentException.
/// </summary>
public struct ConnectorSet {
    public Bone Slot01;
    public Bone Slot02;
    public Bone Slot03;
    public Bone Slot04;
    public Bone Slot05;
    public Bone Slot06;
    public Bone Slot07;
    public Bone Slot08;
    public Bone Slot09;
    public Bone Slot10;
    public Bone Slot11;
    public Bone Slot12;
    public Bone Slot13;
    public Bone Slot14;
    public Bone Slot15;
    public Bone Slot16;
    public Bone Slot17;
    public Bone Slot18;
    public Bone Slot19;
    public Bone Slot20;
    public Bone Slot21;
    public Bone Slot22;
    public Bone Slot23;
    public Bone Slot24;
    public Bone Slot25;
    public Bone Slot26;
    public Bone Slot27;
    public Bone Slot28;
    public Bone Slot29;
    public Bone Slot30;
    public Bone Slot31;
    public Bone Slot32;
    public Bone Slot33;
    /// <summary>
    /// The expected kind for each slot, in ToArray order. Its length is what SlotCount reports, and
    /// it sets how far the Validate loop runs.
    /// </summary>
    private static readonly BoneId[] SlotKinds;
    /// <summary>
    /// Maps a kind to the other kinds it may pair with. AreCompatible looks it up from both sides.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<BoneId, BoneId[]> CompatibleKinds;

    public int SlotCount() {
        return SlotKinds.Length;
    }

    public void Validate() {
        // Copies the fields into an array once, so each slot can be indexed alongside SlotKinds.
        Bone[] slots = this.ToArray();
        for (int k = 0; k < this.SlotCount(); k++) {
            BoneId kind = SlotKinds[k];
            Bone slot = slots[k];
            if (slot == null) {
                // IsOptional returns true for every kind, so an empty slot does not throw here.
                if (!ConnectorSet.IsOptional(kind)) {
                    throw new System.ArgumentException(ResourceStrings4.GetString(-194565954) + kind.ToString() + ResourceStrings4.GetString(-194565941));
                }
            } else if (!ConnectorSet.AreCompatible(slot.GetId(), kind)) {
                throw new System.ArgumentException(ResourceStrings4.GetString(-194565954) + slot.GetId().ToString() + ResourceStrings4.GetString(-194565926));
            }
        }
    }

    public Bone[] ToArray() {
        return new Bone[] {
            this.Slot01,
            this.Slot02,
            this.Slot03,
            this.Slot04,
            this.Slot05,
            this.Slot06,
            this.Slot07,
            this.Slot08,
            this.Slot09,
            this.Slot10,
            this.Slot11,
            this.Slot12,
            this.Slot13,
            this.Slot14,
            this.Slot15,
            this.Slot16,
            this.Slot17,
            this.Slot18,
            this.Slot19,
            this.Slot20,
            this.Slot21,
            this.Slot22,
            this.Slot23,
            this.Slot24,
            this.Slot25,
            this.Slot26,
            this.Slot27,
            this.Slot28,
            this.Slot29,
            this.Slot30,
            this.Slot31,
            this.Slot32,
            this.Slot33
        };
    }

    private static bool IsOptional(BoneId kind) {
        return true;
    }

    private static bool AreCompatible(BoneId first, BoneId second) {
        // The check works both ways. If CompatibleKinds[A] lists B, then AreCompatible(A, B) and
        // AreCompatible(B, A) are both true. ContainsKey is checked before each lookup, so a kind
        // with no entry only fails its own side.
        return first == second || ((ConnectorSet.CompatibleKinds.ContainsKey(first) && System.Linq.Enumerable.Contains<BoneId>(ConnectorSet.CompatibleKinds[first], second)) || (ConnectorSet.CompatibleKinds.ContainsKey(second) && System.Linq.Enumerable.Contains<BoneId>(ConnectorSet.CompatibleKinds[second], first)));
    }
}
