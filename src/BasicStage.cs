using System.Collections.Generic;

/// <summary>
/// Base of every stage StageManager drives. StageManager makes a stage by its class name, so each
/// stage needs a public parameterless constructor. init runs the first time a stage is entered and
/// resume on later entries; update and draw run each frame while it is the current stage.
/// </summary>
public abstract class BasicStage
{
	public BasicStage()
	{
	}

	public abstract void init(ChangeStageParamater param);

	public abstract void suspend();

	public abstract void resume();

	public abstract void update(float deltaTime);

	public abstract void draw();

	/// <summary>
	/// Adds the resources the stage needs loaded before init. StageManager loads them as one
	/// package named after the stage. None by default.
	/// </summary>
	public virtual void getPreloadResources(List<string> resourceList)
	{
	}

	/// <summary>
	/// Runs on a worker thread while the stage is entered; StageManager waits for it to return
	/// before the change is done.
	/// </summary>
	public virtual void multiThreadTask()
	{
	}

	public virtual void goNextStage()
	{
	}

	public override string ToString()
	{
		return GetType().Name;
	}
}
