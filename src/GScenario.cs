using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// To control any scenario.
/// </summary>
public class GScenario : MonoBehaviour{

	/// <summary>
	/// Scenario base.
	/// </summary>
	public abstract class IScenario{

		/// <summary>
		/// A scenario step function.
		/// </summary>
		public delegate void NextFunction();

		/// <summary>
		/// The scenario function.
		/// </summary>
		private NextFunction scenarioFunction;

		/// <summary>
		/// The wait time count.
		/// </summary>
		private float waitTimeCount;

		/// <summary>
		/// Call before "update".
		/// If the scenario function is not null, The function wont run.
		/// </summary>
		public void tick(){

			// The tick that brings the wait to zero or below still runs nothing. The function runs
			// on the following tick.
			if(this.waitTimeCount>0){
				this.waitTimeCount -= Time.deltaTime;
			}else{
				if(this.scenarioFunction != null){
					// The same function runs on every tick until Next replaces it. Next(null)
					// returns to onScenarioEntryUpdate.
					this.scenarioFunction();
				}else{
					this.onScenarioEntryUpdate();
				}
			}

		}

		/// <summary>
		/// First run function. This function run when first tick or scenario function will be null.
		/// </summary>
		protected abstract void onScenarioEntryUpdate();

		/// <summary>
		/// Next the specified next function.
		/// If you could not return the scenario function to null:
		/// You can set a next function in the scenario function and return it.
		/// Next(..) will not run before the scenario function return.
		/// Input the wait time, if you need wait.
		/// </summary>
		/// <param name="nextFunction">Next.</param>
		protected void Next( NextFunction nextFunction , float waitTime = 0 ){
			this.scenarioFunction = nextFunction;
			this.waitTimeCount = waitTime;
		}

		/// <summary>
		/// Pauses the scenario.
		/// </summary>
		/// <param name="pause">If set to <c>true</c> pause.</param>
		protected void PauseScenario( bool pause ){
			// A paused pack is skipped in Update, so tick stops being called for it until it is
			// unpaused.
			GScenario.Scenario().onScenarioPaused( this , pause );
		}

		/// <summary>
		/// Ends the scenario.
		/// </summary>
		protected void EndScenario(){
			// Removal is deferred until after all ticks of the frame, so scenarioList never
			// changes while it is being iterated.
			GScenario.Scenario().onScenarioEnd( this );
		}
	}

	/// <summary>
	/// Scenario pack.
	/// </summary>
	private class ScenarioPack{
		public IScenario scenario;
		public GameObject listener;
		public string callback;
		public object param;
		public bool isPause;
	}

	/// <summary>
	/// Scenario list.
	/// </summary>
	private List<ScenarioPack> scenarioList;

	/// <summary>
	/// Scenario delete list.
	/// </summary>
	private List<IScenario> scenarioDeleteList;

	/// <summary>
	/// singleton
	/// </summary>
	private static GScenario _scenario = null;
	/// <summary>
	/// Instances come only from AddComponent in Scenario().
	/// </summary>
	private GScenario(){}

	/// <summary>
	/// Init this instance.
	/// </summary>
	private void init(){
		this.scenarioList = new List<ScenarioPack>();
		this.scenarioDeleteList = new List<IScenario>();
	}

	/// <summary>
	/// Perform the specified scenario and listener.
	/// </summary>
	/// <param name="scenario">Scenario.</param>
	/// <param name="listener">Function listener.</param>
	/// <param name="param">Param.</param>
	public static void Perform( IScenario scenario , GameObject listener , string callback , object param = null ){

		// Scenarios are matched by reference. One that has ended but is not yet removed still
		// counts as performing.
		if(IsPerforming( scenario ) ){
			Debug.Log("You can't run the same scenario object at the same time.");
			return;
		}

		ScenarioPack pack = new ScenarioPack();
		pack.scenario = scenario;
		pack.listener = listener;
		pack.callback = callback;
		pack.param = param;

		// A pack added during a tick is ticked in the same frame, because the loop reads Count on
		// each pass.
		Scenario ().scenarioList.Add( pack );
	}

	/// <summary>
	/// Determines whether this instance is Performing the specified scenario.
	/// </summary>
	/// <returns><c>true</c> if this instance is Performing the specified scenario; otherwise, <c>false</c>.</returns>
	/// <param name="scenario">Scenario.</param>
	public static bool IsPerforming( IScenario scenario ){
		for( int i=0; i<GScenario.Scenario().scenarioList.Count; ++i){
			if(scenario == GScenario.Scenario().scenarioList[i].scenario)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Singleton get
	/// </summary>
	/// <returns>The scenario.</returns>
	private static GScenario Scenario(){

		// The manager is created lazily on first use and survives scene loads.
		if(_scenario == null){
			GameObject newObj = new GameObject ("_GScenario");
			_scenario = newObj.AddComponent<GScenario> ();
			_scenario.init ();
			GameObject.DontDestroyOnLoad(newObj);
		}

		return _scenario;
	}

	void Update(){

		for( int i=0; i<this.scenarioList.Count; ++i){
			if(!this.scenarioList[i].isPause)
				this.scenarioList[i].scenario.tick();
		}

		while( this.scenarioDeleteList.Count > 0){

			// get first
			IScenario scenario = this.scenarioDeleteList[0];
			this.scenarioDeleteList.RemoveAt(0);

			// A scenario ended twice is listed twice, but the second entry finds no pack, so the
			// callback fires only once.
			for( int i=0; i<this.scenarioList.Count; ++i){
				if(scenario == this.scenarioList[i].scenario){
					ScenarioPack pack = this.scenarioList[i];
					this.scenarioList.RemoveAt(i);
					
					if(pack.listener != null){
						// A missing receiver method is not an error.
						pack.listener.SendMessage( pack.callback , pack.param , SendMessageOptions.DontRequireReceiver);
					}
					break;
				}
			}
		}

	}

	/// <summary>
	/// Call while a scenario paused.
	/// </summary>
	/// <param name="scenario">Scenario.</param>
	/// <param name="isPause">If set to <c>true</c> is pause.</param>
	private void onScenarioPaused( IScenario scenario , bool isPause ){
		for( int i=0; i<this.scenarioList.Count; ++i){
			if(scenario == this.scenarioList[i].scenario){
				this.scenarioList[i].isPause = isPause;
				break;
			}
		}
	}

	/// <summary>
	/// Call while a scenario end.
	/// </summary>
	/// <param name="scenario">Scenario.</param>
	private void onScenarioEnd( IScenario scenario ){
		this.scenarioDeleteList.Add( scenario );
	}

}
