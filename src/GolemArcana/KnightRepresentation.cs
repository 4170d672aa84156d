namespace GolemArcana
{
}
