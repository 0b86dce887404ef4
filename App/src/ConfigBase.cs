/*
 * Holds two flat buffers for a batch of 128 samples: ParameterCount doubles of input per sample
 * and 66 quaternions of output per sample. Render walks the batch and hands each sample's input
 * slice and a shared PoseStore to FillSample. It then stores the resulting rotations, with the
 * translation packed into the sample's last quaternion. GetRange copies one sample's 66
 * quaternions out, and SamplePose turns sample 0 back into a Pose3D and passes it to
 * OnPoseApplied.
 */
using System;
using global::System.Diagnostics;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;
using SharpDX;
using global::evveTix.CharacterAnimation;
using evveTix.ModelData;

/// <summary>
/// ポーズのサンプルデータを作成して保持し、サンプルからポーズを復元する。
/// </summary>
public class ConfigBase : CharacterPoseTracker, IArrayBuffer<Quaternion>, IDoubleArrayProvider, AnimationLayer
{
    /// <summary>
    /// 1 サンプルあたりの入力データ数。
    /// </summary>
    public static int ParameterCount = 39;

    /// <summary>
    /// 入力データ数。
    /// </summary>
    public int ValueCount()
    {
        return this.GetFeatureCount();
    }

    /// <summary>
    /// 出力データ数。
    /// </summary>
    public int SampleCount()
    {
        return 66;
    }

    /// <summary>
    /// サンプルデータの入力側。
    /// </summary>
    public double[] GetDoubleValues()
    {
        return this.values;
    }

    /// <summary>
    /// サンプルデータの入力側。
    /// </summary>
    private double[] values;

    /// <summary>
    /// 入力側のデータを設定する。
    /// </summary>
    private void SetValues(double[] values)
    {
        this.values = values;
    }

    /// <summary>
    /// サンプルデータの出力側。
    /// </summary>
    public Quaternion[] GetAll()
    {
        return this.rotations;
    }

    /// <summary>
    /// サンプルデータの出力側。
    /// </summary>
    private Quaternion[] rotations;

    /// <summary>
    /// 出力側のデータを設定する。
    /// </summary>
    private void SetRotations(Quaternion[] rotations)
    {
        this.rotations = rotations;
    }

    /// <summary>
    /// サンプル数。
    /// </summary>
    private int batchSize = 128;


    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public ConfigBase()
    {
        // サンプルデータ。
        this.SetValues(new double[ConfigBase.ParameterCount * this.batchSize]);
        // Buffer sizes are fixed here, so changing ParameterCount later does not resize the input
        // buffer.
        this.SetRotations(new Quaternion[this.SampleCount() * this.batchSize]);
    }

    /// <summary>
    /// サンプルデータを作成する。
    /// </summary>
    public void Render()
    {
        var sample = new double[this.ValueCount()];

        // temp is created once, so KeyPose1 carries over from one sample to the next instead of
        // being reset to the selected pose.
        var temp = new PoseStore()
        {
            KeyPose1 = CharacterFactory.GetSelectedPose().Clone()
        };

        for (int i = 0; i < this.batchSize; i++)
        {
            // Sample i's input starts at i * ValueCount(). Its output occupies indices 66 * i to
            // 66 * i + 65, with the translation stored as (X, Y, Z, 1) in the last one, for
            // example index 197 for i = 2.
            Array.Copy(this.GetDoubleValues(), i * this.ValueCount(), sample, 0, this.ValueCount());
            this.FillSample(sample, temp);
            Array.Copy(temp.KeyPose1.Rotations, 0, this.GetAll(), this.SampleCount() * i, temp.KeyPose1.Rotations.Length);
            this.GetAll()[this.SampleCount() * i + this.SampleCount() - 1] = new Quaternion(temp.KeyPose1.Translation.X, temp.KeyPose1.Translation.Y, temp.KeyPose1.Translation.Z, 1.0f);
        }
    }

    /// <summary>
    /// 指定した位置のサンプルを取り出す。
    /// </summary>
    public Quaternion[] GetRange(int index)
    {
        var r = new Quaternion[this.SampleCount()];

        Array.Copy(
            this.GetAll(),
            index * this.SampleCount(),
            r,
            0,
            this.SampleCount());

        return r;
    }

    /// <summary>
    /// 先頭のサンプルをポーズに変換する。
    /// </summary>
    public Pose3D SamplePose()
    {
        Quaternion[] nnOutput = this.GetRange(0);

        // 姿勢は現在の姿勢をコピーする。
        Pose3D outputPose = CharacterFactory.GetSelectedPose().Clone();

        // The translation is read at index Rotations.Length of sample 0, and the first
        // Rotations.Length entries become the rotations; all other pose data comes from the clone
        // of the selected pose.
        Quaternion outT = nnOutput[outputPose.Rotations.Length];
        outputPose.Translation.X = outT.X;
        outputPose.Translation.Y = outT.Y;
        outputPose.Translation.Z = outT.Z;

        System.Array.Copy(nnOutput, outputPose.Rotations, outputPose.Rotations.Length);

        this.OnPoseApplied(outputPose);

        return outputPose;
    }

    /// <summary>
    /// 指定したビューポートにポーズを適用する。
    /// </summary>
    public void ApplyPose(CharacterViewport viewport)
    {
        this.ApplyToViewport(viewport);
    }
}
