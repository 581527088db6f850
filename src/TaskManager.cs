public class TaskManager
{
}
