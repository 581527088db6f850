public class PathFinding
{
}
