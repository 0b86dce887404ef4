internal struct TransformTriple
{
    public zalleLixMath.Vector3d First;
    public zalleLixMath.Vector3d Second;
    public zalleLixMath.Vector3d Third;
}
