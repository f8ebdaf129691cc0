using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Runs the behaviour script of a scripted unit (or unit part) against its IAIApi.
///
/// A script is UTF-8 text, one instruction a line; ';' or '#' starts a comment and "name:" marks a
/// label. Words are split at blanks, and "quoted text" is one word.
///   wait SECONDS                 pause this long
///   waitanim                     pause until the unit's animation reports AnimOver
///   waitcb N                     pause until an animation event calls Callback(N)
///   goto LABEL
///   if A OP B goto LABEL         OP is == != &lt; &lt;= &gt; &gt;=
///   random PERCENT goto LABEL
///   set VAR VALUE / add VAR VALUE
///   listen DOWN|DEAD|ATTACK|HIDDEN true|false
///   on damage LABEL / on hook N LABEL / on callback N LABEL
///   debug true|false
///   end                          stop until Init runs the script again
///   METHOD ARGS...               call the IAIApi method of that name
/// A value (A, B, VALUE) is a number, true/false, a variable, the variable "damage" (the HP taken
/// by the last hit), or an IAIApi query with its arguments in brackets: GetHp, CheckSituation(0,300).
/// An event with a handler (on ...) jumps there, ending any pause.
/// </summary>
public class AIBrain : MonoBehaviour
{
	/// <summary>
	/// What a scripted unit or part lets its brain read and do.
	/// </summary>
	public interface IAIApi
	{
		BattleManager GetBattleManager();
		UnitManager GetUnitManager();
		BattleCamera GetBattleCamera();
		UnitBase GetUnit();
		UnitBase GetMainTarget();
		List<UnitBase> GetAttackTargets();
		List<GameClass.UnitAttackCollision> GetCollisions();
		UnitBase.eMoveDirection GetDirection();
		int GetAction();
		void SetAction(int i);
		bool IsLocked();
		void SetLock(bool b);
		void Trigger(string s);
		void Flag(string s, bool b);
		void Death();
		void AddAttack(string name);
		void AddThrow(string name);
		void AddDummy(string s);
		void AddElement(AIElement e);
		void Attack();
		int GetHp();
		int GetLifeHpMax();
		bool IsTargetInRange();
		bool IsTargetBehind();
		int NeedBackStep();
		float GetDownTime();
		int GetDownHp();
		float GetDownHpMax();
		float GetAttackWaitTime();
		int CheckSituation(int flag, int param = 0);
		float GetMoveSpeed();
		void SearchTarget(int i);
		void SetFlyPosition(float f);
		void SetFly(bool b, float f, int i);
		void SetFloat(bool b, float f, int i);
		void SetTarget(int i, bool b1, bool b2);
		void Move(float f);
		void EnablePart(int i, bool b);
		void SetMove(float f1, float f2, int i);
		void DownEffect();
		void ResetDownHp();
		void RemoveDamageParts();
		void SetAttackRange(int i1, int i2);
		void SetAttackWaitTime(float f);
		void SetLineIndex(int i);
		void ApplyAlteration(int _id, UnitBase _attacker, int _value, int _spread);
		void ClearAlteration(int _id, UnitBase _attacker, int _spread);
		void Flip();
		void SetSpeed(float moveSpeed, float animSpeed);
		void FreezeTarget(int i1, int i2, bool b);
		void CancelThrow();
		void UpdateAttackTarget();
		void CancelMove();
		void InitColorize(Color c);
		void ForceFlinch(int i1, int i2, bool b);
		void Spawn(string filename, int xpos, int ypos);
		void SetRush();
		void StartRush();
		void EnableCollision(bool on);
		void RequestControl(bool on);
		void InitiateBirth(int p = 0);
		void StartHoming(bool p);
		void SetBlock(bool on);
		void SetCollisionIndex(int i);
	}

	/// <summary>
	/// States the script reports to its unit with "listen".
	/// </summary>
	public enum LISTENER
	{
		DOWN,
		DEAD,
		ATTACK,
		HIDDEN,
	}

	/// <summary>
	/// Readers of little-endian binary data (also used for the asset bundle packs). A short is
	/// unsigned; a string is a 2-byte length followed by that many UTF-8 bytes.
	/// </summary>
	public static class Utils
	{
		public static int ReadShort(byte[] _bytes, int _ptr)
		{
			return _bytes[_ptr] | (_bytes[_ptr + 1] << 8);
		}

		public static int ReadInt(byte[] _bytes, int _ptr)
		{
			return _bytes[_ptr] | (_bytes[_ptr + 1] << 8) | (_bytes[_ptr + 2] << 16) | (_bytes[_ptr + 3] << 24);
		}

		public static string ReadString(byte[] _bytes, int _ptr)
		{
			int length = ReadShort(_bytes, _ptr);
			return Encoding.UTF8.GetString(_bytes, _ptr + 2, length);
		}
	}

	/// <summary>
	/// A script with no wait in a loop would never give the frame back; the count of instructions
	/// one Run may execute stops it.
	/// </summary>
	private const int MAX_STEPS_PER_RUN = 1000;

	private enum eWait
	{
		NONE,
		TIME,
		ANIM,
		CALLBACK,
		END,
	}

	private IAIApi m_api;
	private string m_name = string.Empty;
	private List<string[]> m_lines = new List<string[]>();
	private Dictionary<string, int> m_labels = new Dictionary<string, int>();
	private Dictionary<string, float> m_vars = new Dictionary<string, float>();
	private Dictionary<string, int> m_handlers = new Dictionary<string, int>();
	private bool[] m_listeners = new bool[Enum.GetValues(typeof(LISTENER)).Length];
	private int m_pc;
	private eWait m_wait;
	private float m_wait_time;
	private int m_wait_callback;
	private bool m_debug;

	/// <summary>
	/// Reads the script; it starts running after Init.
	/// </summary>
	public void LoadScript(byte[] _bytes)
	{
		m_lines.Clear();
		m_labels.Clear();
		string text = Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');
		foreach (string raw in text.Split('\n')) {
			string line = raw.Trim();
			int comment = IndexOfComment(line);
			if (comment >= 0) {
				line = line.Substring(0, comment).Trim();
			}
			if (line.Length == 0) {
				continue;
			}
			if (line.EndsWith(":") && line.IndexOf(' ') < 0) {
				m_labels[line.Substring(0, line.Length - 1)] = m_lines.Count;
				continue;
			}
			m_lines.Add(Tokenize(line));
		}
	}

	/// <summary>
	/// Binds the brain to its unit and starts the script from the top with no variables, handlers
	/// or listener flags.
	/// </summary>
	public void Init(IAIApi _api, string _name)
	{
		m_api = _api;
		m_name = _name ?? string.Empty;
		m_vars.Clear();
		m_handlers.Clear();
		Array.Clear(m_listeners, 0, m_listeners.Length);
		m_pc = 0;
		m_wait = eWait.NONE;
	}

	public bool CheckListener(LISTENER _listener)
	{
		return m_listeners[(int)_listener];
	}

	public bool IsDebugMode()
	{
		return m_debug;
	}

	public void Run()
	{
		if (m_api == null) {
			return;
		}
		if (m_wait == eWait.TIME) {
			m_wait_time -= Time.deltaTime;
			if (m_wait_time > 0f) {
				return;
			}
			m_wait = eWait.NONE;
		}
		for (int steps = 0; m_wait == eWait.NONE && steps < MAX_STEPS_PER_RUN; ++steps) {
			if (m_pc >= m_lines.Count) {
				m_wait = eWait.END;
				break;
			}
			string[] line = m_lines[m_pc++];
			Execute(line);
		}
	}

	public void Damage(UnitBase.DamageInfo _damage_info)
	{
		m_vars["damage"] = _damage_info.damage_hp;
		Jump("damage");
	}

	public void Hook(int _type)
	{
		Jump("hook " + _type);
	}

	public void AnimOver()
	{
		if (m_wait == eWait.ANIM) {
			m_wait = eWait.NONE;
		}
	}

	public void Callback(int _cb)
	{
		if (m_wait == eWait.CALLBACK && m_wait_callback == _cb) {
			m_wait = eWait.NONE;
			return;
		}
		Jump("callback " + _cb);
	}

	private void Jump(string _event)
	{
		int pc;
		if (m_handlers.TryGetValue(_event, out pc)) {
			m_pc = pc;
			m_wait = eWait.NONE;
		}
	}

	private void Execute(string[] _line)
	{
		switch (_line[0]) {
		case "wait":
			m_wait = eWait.TIME;
			m_wait_time = Value(_line[1]);
			break;
		case "waitanim":
			m_wait = eWait.ANIM;
			break;
		case "waitcb":
			m_wait = eWait.CALLBACK;
			m_wait_callback = (int)Value(_line[1]);
			break;
		case "goto":
			m_pc = Label(_line[1]);
			break;
		case "if":
			// if A OP B goto LABEL
			if (Compare(Value(_line[1]), _line[2], Value(_line[3]))) {
				m_pc = Label(_line[5]);
			}
			break;
		case "random":
			if (UnityEngine.Random.Range(0f, 100f) < Value(_line[1])) {
				m_pc = Label(_line[3]);
			}
			break;
		case "set":
			m_vars[_line[1]] = Value(_line[2]);
			break;
		case "add":
			m_vars[_line[1]] = Value(_line[1]) + Value(_line[2]);
			break;
		case "listen":
			m_listeners[(int)(LISTENER)Enum.Parse(typeof(LISTENER), _line[1])] = bool.Parse(_line[2]);
			break;
		case "on":
			// on damage LABEL / on hook N LABEL / on callback N LABEL
			if (_line.Length == 3) {
				m_handlers[_line[1]] = Label(_line[2]);
			}
			else {
				m_handlers[_line[1] + " " + (int)Value(_line[2])] = Label(_line[3]);
			}
			break;
		case "debug":
			m_debug = bool.Parse(_line[1]);
			break;
		case "end":
			m_wait = eWait.END;
			break;
		default:
			string[] args = new string[_line.Length - 1];
			Array.Copy(_line, 1, args, 0, args.Length);
			Call(_line[0], args);
			break;
		}
		if (m_debug) {
			Debug.Log(string.Format("AIBrain({0}) {1}", m_name, string.Join(" ", _line)));
		}
	}

	private int Label(string _label)
	{
		int pc;
		if (!m_labels.TryGetValue(_label, out pc)) {
			throw new ArgumentException(string.Format("AIBrain({0}): no label {1}", m_name, _label));
		}
		return pc;
	}

	private static bool Compare(float _a, string _op, float _b)
	{
		switch (_op) {
		case "==": return _a == _b;
		case "!=": return _a != _b;
		case "<": return _a < _b;
		case "<=": return _a <= _b;
		case ">": return _a > _b;
		case ">=": return _a >= _b;
		}
		throw new ArgumentException("AIBrain: unknown operator " + _op);
	}

	private float Value(string _word)
	{
		float number;
		if (float.TryParse(_word, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
			return number;
		}
		if (_word == "true" || _word == "false") {
			return _word == "true" ? 1f : 0f;
		}
		if (m_vars.TryGetValue(_word, out number)) {
			return number;
		}
		// A query: Name or Name(arg,arg)
		string name = _word;
		string[] args = new string[0];
		int open = _word.IndexOf('(');
		if (open >= 0 && _word.EndsWith(")")) {
			name = _word.Substring(0, open);
			string inner = _word.Substring(open + 1, _word.Length - open - 2);
			args = inner.Length > 0 ? inner.Split(',') : args;
		}
		object result = Call(name, args);
		if (result is bool) {
			return (bool)result ? 1f : 0f;
		}
		if (result == null) {
			return 0f;
		}
		return Convert.ToSingle(result, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Calls the IAIApi method with this name that takes the given arguments, filling left-out
	/// optional ones with their defaults.
	/// </summary>
	private object Call(string _name, string[] _args)
	{
		foreach (MethodInfo method in typeof(IAIApi).GetMethods()) {
			if (method.Name != _name) {
				continue;
			}
			ParameterInfo[] parameters = method.GetParameters();
			if (_args.Length > parameters.Length) {
				continue;
			}
			object[] values = new object[parameters.Length];
			bool fits = true;
			for (int i = 0; i < parameters.Length && fits; ++i) {
				if (i < _args.Length) {
					values[i] = Argument(_args[i].Trim(), parameters[i].ParameterType);
				}
				else if (parameters[i].IsOptional) {
					values[i] = parameters[i].DefaultValue;
				}
				else {
					fits = false;
				}
			}
			if (fits) {
				return method.Invoke(m_api, values);
			}
		}
		throw new ArgumentException(string.Format("AIBrain({0}): no command {1} with {2} arguments", m_name, _name, _args.Length));
	}

	private object Argument(string _word, Type _type)
	{
		if (_type == typeof(string)) {
			return _word;
		}
		if (_type == typeof(bool)) {
			return Value(_word) != 0f;
		}
		if (_type == typeof(int)) {
			return (int)Value(_word);
		}
		if (_type == typeof(float)) {
			return Value(_word);
		}
		if (_type == typeof(Color)) {
			// r,g,b[,a]
			string[] parts = _word.Split(',');
			return new Color(Value(parts[0]), Value(parts[1]), Value(parts[2]), parts.Length > 3 ? Value(parts[3]) : 1f);
		}
		if (typeof(UnitBase).IsAssignableFrom(_type)) {
			// The only unit a script can name is its own.
			return _word == "self" ? m_api.GetUnit() : null;
		}
		throw new ArgumentException(string.Format("AIBrain({0}): cannot pass {1} as {2}", m_name, _word, _type.Name));
	}

	private static int IndexOfComment(string _line)
	{
		bool quoted = false;
		for (int i = 0; i < _line.Length; ++i) {
			if (_line[i] == '"') {
				quoted = !quoted;
			}
			else if (!quoted && (_line[i] == ';' || _line[i] == '#')) {
				return i;
			}
		}
		return -1;
	}

	private static string[] Tokenize(string _line)
	{
		List<string> words = new List<string>();
		StringBuilder word = new StringBuilder();
		bool quoted = false;
		bool has_word = false;
		foreach (char c in _line) {
			if (c == '"') {
				quoted = !quoted;
				has_word = true;
			}
			else if (!quoted && char.IsWhiteSpace(c)) {
				if (has_word) {
					words.Add(word.ToString());
					word.Length = 0;
					has_word = false;
				}
			}
			else {
				word.Append(c);
				has_word = true;
			}
		}
		if (has_word) {
			words.Add(word.ToString());
		}
		return words.ToArray();
	}
}
