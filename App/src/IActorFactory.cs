/*
 * Declares one factory call that turns layout, actor count, appearance and run settings into
 * ProjectSettings.
 */
using evveTix.CharacterAnimation;

public interface IActorFactory
{
    ProjectSettings CreateActor(string workingDir, evveTix.Video.VideoLayout VideoLayout, SemanticVersion SavedProjectInput, int actorCount, ActorAppearance appearance, ActorHeightSelector runSettings, bool prestart);
}
