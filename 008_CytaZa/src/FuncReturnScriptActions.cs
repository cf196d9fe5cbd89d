using System;
using UnityEngine;

namespace CytaZa
{
  // BOOL

  [ScriptNode("Actions/CytaZa/Functions/Returns/Boolean Return", "A boolean output return for a function.", AllowInStages = false)]
  internal sealed class FuncBoolReturnScriptAction : FuncReturnScriptAction<bool>
  {
  }

  // INT

  [ScriptNode("Actions/CytaZa/Functions/Returns/Integer Return", "An integer output return for a function.", AllowInStages = false)]
  internal sealed class FuncIntReturnScriptAction : FuncReturnScriptAction<int>
  {

  }

  // FLOAT

  [ScriptNode("Actions/CytaZa/Functions/Returns/Float Return", "A float output return for a function.", AllowInStages = false)]
  internal sealed class FuncFloatReturnScriptAction : FuncReturnScriptAction<float>
  {

  }

  // STRING

  [ScriptNode("Actions/CytaZa/Functions/Returns/String Return", "A string output return for a function.", AllowInStages = false)]
  internal sealed class FuncStringReturnScriptAction : FuncReturnScriptAction<string>
  {

  }

  // Vector2

  [ScriptNode("Actions/CytaZa/Functions/Returns/Vector2 Return", "A 2D Vector output return for a function.", AllowInStages = false)]
  internal sealed class FuncVec2ReturnScriptAction : FuncReturnScriptAction<Vector2>
  {

  }

  // Vector3

  [ScriptNode("Actions/CytaZa/Functions/Returns/Vector3 Return", "A 3D Vector output return for a function.", AllowInStages = false)]
  internal sealed class FuncVec3ReturnScriptAction : FuncReturnScriptAction<Vector3>
  {

  }

  // Actor

  [ScriptNode("Actions/CytaZa/Functions/Returns/Actor Return", "An actor output return for a function.", AllowInStages = false)]
  internal sealed class FuncActorReturnScriptAction : FuncReturnScriptAction<ScriptActor>
  {

  }

  // GameObject

  [ScriptNode("Actions/CytaZa/Functions/Returns/Game Object Return", "A game object output return for a function.", AllowInStages = false)]
  internal sealed class FuncGameObjReturnScriptAction : FuncReturnScriptAction<GameObject>
  {

  }

  // Transform

  [ScriptNode("Actions/CytaZa/Functions/Returns/Transform Return", "A transform output return for a function.", AllowInStages = false)]
  internal sealed class FuncTransformReturnScriptAction : FuncReturnScriptAction<Transform>
  {

  }

  // Unity Object

  [ScriptNode("Actions/CytaZa/Functions/Returns/Object Return", "A unity object output return for a function.", AllowInStages = false)]
  internal sealed class FuncUnityObjReturnScriptAction : FuncReturnScriptAction<UnityEngine.Object>
  {

  }

  // OBJECT

  [ScriptNode("Actions/CytaZa/Functions/Returns/Raw Return", "A raw object output return for a function.", AllowInStages = false)]
  internal sealed class FuncRawObjReturnScriptAction : FuncReturnScriptAction<object>
  {

  }
}
