/*
 * Steps an Animator through four cumulative states with the E and Q keys by raising or lowering an
 * index and mapping it to three bool parameters. Awake caches the Animator from the same object,
 * and Start then applies the initial state.
 */
using UnityEngine;

public class AnimationTestController : MonoBehaviour
{
    private int currentIndex = 0;
    private Animator _animator;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    void Start()
    {
        SetState();
    }

    void SetState()
    {
        // Clamping keeps repeated presses from running past the ends: pressing Q at 0 gives -1,
        // which clamps back to 0 and re-applies state 0.
        currentIndex = System.Math.Max(currentIndex, 0);
        currentIndex = System.Math.Min(currentIndex, 3);
        Debug.Log(currentIndex);

        // Each state turns on one more flag than the one before it, so state 2 means constructed
        // and connected but not satisfied.
        switch(currentIndex)
        {
            case 0:
                _animator.SetBool("constructed", false);
                _animator.SetBool("connected", false);
                _animator.SetBool("satisfied", false);
                break;
            case 1:
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", false);
                _animator.SetBool("satisfied", false);
                break;
            case 2:
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", true);
                _animator.SetBool("satisfied", false);
                break;
            case 3:
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", true);
                _animator.SetBool("satisfied", true);
                break;
        }
    }

    void Update()
    {
        //increment
        if(Input.GetKeyDown(KeyCode.E))
        {
            currentIndex++;
            // The direction is set before SetState so the Animator sees it together with the new
            // flags.
            _animator.SetFloat("constructionDirection", 1f);
            SetState();
        }

        //decrement
        if(Input.GetKeyDown(KeyCode.Q))
        {
            currentIndex--;
            _animator.SetFloat("constructionDirection", -1f);
            SetState();
        }

    }
}
