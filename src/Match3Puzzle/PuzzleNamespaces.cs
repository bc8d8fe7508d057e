// Namespaces that the using directives of BannerAdTicker.cs and Puzzle.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.pets.model.constants
{
}
namespace com.ea.pets.model.Dictionary
{
}
namespace leash.core.anim
{
}
namespace leash.core.animation
{
}
namespace leash.core.asset
{
}
namespace leash.core.content
{
}
namespace leash.core.executor
{
}
namespace leash.core.lib
{
}
namespace leash.core.math
{
}
namespace leash.core.restart
{
}
namespace leash.core.ui.animation
{
}
namespace leash.core.value
{
}
namespace leash.game.ai.AICommon
{
}
namespace leash.game.ai.PuzzleAI
{
}
namespace leash.game.cheats
{
}
namespace leash.game.content
{
}
namespace leash.game.definition
{
}
namespace leash.game.dynamicDifficulty.puzzle.puzzleGoals
{
}
namespace leash.game.generator.board
{
}
namespace leash.game.holder
{
}
namespace leash.game.hud
{
}
namespace leash.game.iap.product
{
}
namespace leash.game.instruction
{
}
namespace leash.game.logging.analysis
{
}
namespace leash.game.matching
{
}
namespace leash.game.metric.marketing
{
}
namespace leash.game.model.erc.puzzle
{
}
namespace leash.game.myworld
{
}
namespace leash.game.quests
{
}
namespace leash.game.story
{
}
namespace leash.game.strategy
{
}
namespace leash.game.test
{
}
namespace leash.game.ui.puzzle
{
}
namespace leash.game.ui.toggles
{
}
namespace leash.game.util.extentions
{
}
namespace leash.game.widgets
{
}
