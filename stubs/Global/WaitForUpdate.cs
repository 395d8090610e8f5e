// Stand-in for Unity3dAsyncAwaitUtil's WaitForUpdate: awaiting it resumes on the player loop in the next frame's update.
public class WaitForUpdate
{
}
