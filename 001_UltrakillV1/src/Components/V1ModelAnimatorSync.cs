/*
 * Feeds a player's model Animator each frame from state the game already has on this machine.
 * Start finds the Animator, the body behind the model, its movement controller and the
 * controller's parameter names. Update then works out horizontal speed, guessing it from position
 * changes on non-authority copies, and sets each float or bool only if that parameter exists.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Drives a remote player's model Animator from the game state the server already
    /// replicates, setting only the parameters its Animator controller has.
    /// </summary>
    public class V1ModelAnimatorSync : MonoBehaviour
    {
        private Animator _animator;
        private CharacterBody _body;
        private V1MovementController _movement;

        /// <summary>
        /// SetFloat and SetBool check this set, so a parameter the controller doesn't declare is
        /// skipped instead of being set.
        /// </summary>
        private readonly HashSet<string> _params = new HashSet<string>();

        private Vector3 _lastPosition;
        private bool _hasLastPosition;
        private Vector3 _remoteVelocity;

        private void Start()
        {
            _animator = GetComponentInChildren<Animator>();
            CharacterModel model = GetComponentInParent<CharacterModel>();
            _body = model ? model.body : null;
            _movement = _body ? _body.GetComponent<V1MovementController>() : null;

            if (_animator)
            {
                foreach (AnimatorControllerParameter p in _animator.parameters)
                    _params.Add(p.name);
            }
        }

        private void Update()
        {
            if (!_animator || !_body) return;

            CharacterMotor motor = _body.characterMotor;
            // The CharacterMotor's velocity is authority-replicated; a remote client's copy is
            // stale, so estimate it there from how far the transform has moved since last frame.
            Vector3 velocity = motor ? motor.velocity : Vector3.zero;
            if (!_body.hasEffectiveAuthority && Time.deltaTime > 0f)
            {
                Vector3 position = _body.transform.position;
                // On the first remote frame there is no earlier position, so only the position is
                // stored and the estimate stays at zero.
                if (_hasLastPosition)
                {
                    Vector3 instant = (position - _lastPosition) / Time.deltaTime;
                    // Exponential smoothing: at 60 fps dt is about 0.0167, so the factor is 1 -
                    // e^-0.25, about 0.22, moving the estimate roughly 22% toward the latest speed
                    // each frame.
                    _remoteVelocity = Vector3.Lerp(_remoteVelocity, instant, 1f - Mathf.Exp(-15f * Time.deltaTime));
                }
                _lastPosition = position;
                _hasLastPosition = true;
                velocity = _remoteVelocity;
            }
            // Dropping the vertical part makes moveSpeed horizontal speed only, so falling or
            // jumping does not count as moving.
            velocity.y = 0f;

            SetFloat("moveSpeed", velocity.magnitude);
            SetBool("isGrounded", motor && motor.isGrounded);
            SetBool("isSprinting", _body.isSprinting);
            // Without a movement controller these three bools are never set and keep whatever
            // value the Animator already holds.
            if (_movement)
            {
                SetBool("isSliding", _movement.IsSliding);
                SetBool("isSlamming", _movement.IsSlamming);
                SetBool("isDashing", _movement.IsDashing);
            }
        }

        private void SetFloat(string parameter, float value)
        {
            if (_params.Contains(parameter)) _animator.SetFloat(parameter, value);
        }

        private void SetBool(string parameter, bool value)
        {
            if (_params.Contains(parameter)) _animator.SetBool(parameter, value);
        }
    }
}
