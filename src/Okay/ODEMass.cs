using System;
using UnityEngine;

namespace Okay
{
    [Serializable]
    public class ODEMass
    {
        [Tooltip( "Mass" )]
        public float mass;

        [Tooltip( "Center Of Gravity (center of mass)" )]
        public Vector3 cog;

        [Matrix3x3, Tooltip( "Inertia Tensor" )]
        public Matrix4x4 I;

        /// <summary>
        /// Cached inverse tensor, refreshed only by ComputeInverse and only when IsValid holds;
        /// otherwise it keeps its previous value.
        /// </summary>
        internal Matrix4x4 invI;
        internal float invMass;

        public ODEMass() => SetZero();

        public void SetZero()
        {
            mass = 0.0f;
            cog = Vector3.zero;
            I = Matrix4x4.zero;
            invMass = 0.0f;
            invI = Matrix4x4.zero;
            // The homogeneous element is set to 1 so the 4x4 matrix can be inverted while the 3x3
            // block holds the tensor; IsValid requires it to be positive.
            I[ 3, 3 ] = 1.0f;
        }

        /// <summary>
        /// Requires positive mass and a positive diagonal; a freshly zeroed mass fails because its
        /// mass and diagonal are 0.
        /// </summary>
        public bool IsValid() => mass > 0.0f && I[0, 0] > 0.0f && I[1, 1] > 0.0f && I[2, 2] > 0.0f && I[3, 3] > 0.0f;

        public void Adjust( float newmass )
        {
            // Scales the tensor by the mass ratio, since inertia is linear in mass: mass 2
            // adjusted to 6 gives k = 3 and triples every 3x3 element. Expects a nonzero current
            // mass.
            var k = newmass / mass;
            mass = newmass;
            for( var i = 0; i < 3; i++ )
                for( var j = 0; j < 3; j++ )
                    I[i, j] *= k;
            ComputeInverse();
        }

        internal void ComputeInverse()
        {
            // When invalid, invI and invMass are left untouched, so after SetZero they stay zero.
            if( IsValid() )
            {
                invI = I.inverse;
                invMass = 1.0f / mass;
            }
        }

        public void SetFromRigidBody( Rigidbody body )
        {
            mass = body.mass;
            cog = body.centerOfMass;
            // Builds the tensor R D Rᵀ as a TRS matrix from the Unity body's centre, rotation and
            // diagonal, times Rᵀ, so it also carries the translation in column 3.
            I = Matrix4x4.TRS( body.centerOfMass, body.inertiaTensorRotation, body.inertiaTensor ) * Matrix4x4.Rotate( Quaternion.Inverse( body.inertiaTensorRotation ) );
            ComputeInverse();
        }

        public void SetCylinder( float density, int direction, float radius, float length ) =>
            SetCylinderTotal( Mathf.PI * radius * radius * length * density, direction, radius, length );

        public void SetCylinderTotal( float totalMass, int direction, float radius, float length )
        {
            Debug.AssertFormat( direction >= 0 && direction <= 2, "bad direction number", this );
            SetZero();

            var r2 = radius * radius;

            mass = totalMass;
            var Ioo = totalMass * ( 0.25f * r2 + ( 1.0f / 12.0f ) * length * length );
            I[0, 0] = Ioo;
            I[1, 1] = Ioo;
            I[2, 2] = Ioo;
            I[ direction, direction ] = totalMass * 0.5f * r2;
            I[3, 3] = 1.0f;
            ComputeInverse();
        }

        /// <summary>
        /// Turns an overall height into the straight-part length by removing both rounded ends,
        /// with the axis fixed to index 1: radius 0.5 and height 2 give length 1.
        /// </summary>
        public void SetCapsulePhysX( float density, float radius, float height ) =>
            SetCapsuleODE( density, 1, radius, height - radius * 2.0f );

        public void SetCapsulePhysXTotal( float totalMass, float radius, float height ) =>
            SetCapsuleODETotal( totalMass, 1, radius, height - radius * 2.0f );

        public void SetCapsuleODE( float density, int direction, float radius, float length )
        {
            SetZero();

            // The mass splits into the cylinder and the two end caps, which together form one full
            // sphere. The sphere term of Ioo adds offset terms in r·L and L² for caps displaced
            // from the centre.
            var M_cyl = Mathf.PI * radius * radius * length * density;
            var M_sph = Mathf.PI * 4.0f / 3.0f * radius * radius * radius * density;
            mass = M_cyl + M_sph;
            var Ioo = M_cyl * ( 0.25f * radius * radius + 1.0f / 12.0f * length * length ) + M_sph *
                ( 0.4f * radius * radius + 3.0f / 8.0f * radius * length + 0.25f * length * length );
            var Idd = ( M_cyl * 0.5f + M_sph * 0.4f ) * radius * radius;
            I[0, 0] = Ioo;
            I[1, 1] = Ioo;
            I[2, 2] = Ioo;
            I[ direction, direction ] = Idd;
            I[3, 3] = 1.0f;
            ComputeInverse();
        }

        public void SetCapsuleODETotal( float totalMass, int direction, float radius, float length )
        {
            // Builds the shape at unit density, then lets Adjust rescale the mass and tensor to
            // totalMass; needs a positive radius so the unit-density mass is nonzero.
            SetCapsuleODE( 1.0f, direction, radius, length );
            Adjust( totalMass );
        }

        public void SetBox( float density, Vector3 size ) => SetBoxTotal( size.x * size.y * size.z * density, size );

        public void SetBoxTotal( float totalMass, Vector3 size )
        {
            SetZero();
            mass = totalMass;
            // Solid box inertia about its centre: mass 12 and size (1,2,3) give the diagonal 13,
            // 10 and 5.
            I[0, 0] = totalMass / 12.0f * ( size.y * size.y + size.z * size.z );
            I[1, 1] = totalMass / 12.0f * ( size.x * size.x + size.z * size.z );
            I[2, 2] = totalMass / 12.0f * ( size.x * size.x + size.y * size.y );
            I[3, 3] = 1.0f;
            ComputeInverse();
        }

        public void SetSphere( float density, float radius ) => SetSphereTotal( 4.1887903f * radius * radius * radius * density, radius );

        public void SetTorusTotal( float totalMass, int direction, float r, float s )
        {
            Debug.Assert( direction >= 0 && direction <= 2, "bad direction number" );
            SetZero();

            var r2 = r * r;
            var s2 = s * s;

            mass = totalMass;
            // Transverse torus inertia m(5s² + 4r²)/8; the entry along direction is then replaced
            // by m(4r² + 3s²)/4.
            var Ioo = totalMass * 0.125f * ( 5.0f * s2 + 4.0f * r2 );
            I[0, 0] = Ioo;
            I[1, 1] = Ioo;
            I[2, 2] = Ioo;
            I[ direction, direction ] = totalMass * 0.25f * ( 4.0f * r2 + 3.0f * s2 );
            I[3, 3] = 1f;
            ComputeInverse();
        }

        public void SetTorus( float density, int direction, float r, float s ) =>
            SetTorusTotal( 19.73921f * r * s * s * density, direction, r, s );

        public void SetSphereTotal( float totalMass, float radius )
        {
            SetZero();
            mass = totalMass;
            // Solid sphere inertia 0.4 m r², equal on all three axes: m 5 and r 1 give 2.
            var I_ = 0.4f * totalMass * radius * radius;
            I[0, 0] = I_;
            I[1, 1] = I_;
            I[2, 2] = I_;
            I[3, 3] = 1.0f;
            ComputeInverse();
        }

        public void Translate( Vector3 trans )
        {
            // Moves the tensor to the shifted centre by adding mass times the difference of the
            // squared cross matrices of the old centre (cr1) and the new centre (cr2), both built
            // by Matrix4x4Extension.SetCrossMatrixPlus.
            var cr1 = Matrix4x4Extension.SetCrossMatrixPlus( cog );
            Matrix4x4 cr2,
                C1C1,
                C2C2;
            {
                var C = trans + cog;
                cr2 = Matrix4x4Extension.SetCrossMatrixPlus( C );
                C1C1 = Matrix4x4Extension.Multiply3x3( cr2, cr2 );
                C2C2 = Matrix4x4Extension.Multiply3x3( cr1, cr1 );
            }

            for( var i = 0; i < 3; i++ )
                for( var j = 0; j < 3; j++ )
                    I[i, j] += mass * ( C2C2[i, j] - C1C1[i, j] );

            // Copies the upper triangle into the lower one so floating-point drift cannot leave
            // the tensor asymmetric.
            I[1, 0] = I[0, 1];
            I[2, 0] = I[0, 2];
            I[2, 1] = I[1, 2];

            cog += trans;
            ComputeInverse();
        }

        public void Rotate( Matrix4x4 R )
        {
            // Forms R·I·Rᵀ on the 3x3 block to express the tensor in the rotated frame; cog is
            // rotated by the same R.
            var I2 = Matrix4x4Extension.Multiply3x3( I, R.transpose );
            I = Matrix4x4Extension.Multiply3x3( R, I2 );
            I[1, 0] = I[0, 1];
            I[2, 0] = I[0, 2];
            I[2, 1] = I[1, 2];
            cog = R.MultiplyVector( cog );
            ComputeInverse();
        }

        public void Add( ODEMass other )
        {
            // Mass-weighted centre: mass 1 at x 0 and mass 3 at x 4 give x 3. The combined mass
            // must be nonzero.
            cog = ( cog * mass + other.cog * other.mass ) / ( mass + other.mass );
            mass += other.mass;
            I = Matrix4x4Extension.Add4x3( I, other.I );
            // Resets the homogeneous element to 1 after the add, matching what every setter
            // leaves.
            I[3, 3] = 1.0f;
            ComputeInverse();
        }

        public void Set( ODEMass other )
        {
            // Copies every field, including the cached inverses, without recomputing; matrices and
            // vectors are structs, so later changes to other do not reach this object.
            cog = other.cog;
            mass = other.mass;
            I = other.I;
            invI = other.invI;
            invMass = other.invMass;
        }
    }
}
