/// <summary>
/// Builds a 3D character from an appearance, returning its expansion levels.
/// </summary>
internal interface ICharacterBuilder
{
    ExpansionLevels BuildCharacter(evveTix.CharacterAnimation.Character3D character, evveTix.CharacterAnimation.ActorAppearance appearance);
}
