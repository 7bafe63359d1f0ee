using UnityEngine;
using System;
using UnityEngine.UI;

public class CreditTextView : MonoBehaviour
	{
	public int steps = 7;
	public int framesPerStep = 1;
	
	protected UnityEngine.UI.Text textBox;
	
	protected int valTo;
	protected int valFrom;
	protected int currentStep;
	
	protected int curVal
		{
		get { return _curVal; }
		
		set
			{
			_curVal = value;
			
			if (textBox != null)
				{
				textBox.text = String.Format("{0:n0}", _curVal);
				}
			}
		}
	
	protected int frameCtr;
	
	protected int _curVal;
	
	public void Awake()
		{
		textBox = GetComponent<UnityEngine.UI.Text>();
		textBox.text = string.Empty;
		
		curVal = 0;
		}

	public void Set(int val, bool skipAnim = false)
		{
		// A repeat of the current target is ignored and does not restart the roll.
		if (valTo == val)
			{
			return;
			}

		valTo = val;

		if (skipAnim)
			{
			//No animation. Skip credit counting animation.
			//We're setting the value immediately.
			curVal = val;
			}
		else
			{
			//We're doing the Credit Counting game, important
			//we're start counting from the value we're currently
			//displaying. NOT the result of the last bet!!!!

			curVal = curVal;
			// Counting starts from the value on screen, so a new Set during a roll continues from
			// there.
			valFrom = curVal;
			
			currentStep = 0;
			frameCtr = 0;
			}
		}
	
	public void Update()
		{
		if (curVal != valTo)
			{
			if (frameCtr >= framesPerStep)
				{
				// Clamping at steps makes the last step land exactly on valTo, which stops the
				// loop in Update.
				currentStep = Mathf.Min(steps, currentStep + 1);
				// Integer maths with the multiply before the divide keeps the result exact; for
				// 100 to 800 over 7 steps, step 3 shows 100 + 700*3/7 = 400. A large difference
				// times currentStep can overflow int.
				curVal = valFrom + (valTo - valFrom) * currentStep / steps;
				frameCtr = 0;
				}
			else
				{
				frameCtr++;
				}
			}
	
		}
	
	
	}
