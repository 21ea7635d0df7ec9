/*
 * Builds 3x3 rotation matrices from a rotation vector by Rodrigues' formula, with identity and
 * zero helpers.
 */
using DotNetMatrix;
using NetTopologySuite.Geometries;
using System;

namespace PelroNex.Photogrammetry
{
    internal static class Matrix
    {
        internal static GeneralMatrix I => GeneralMatrix.Create(new double[3][] { new double[3] { 1, 0, 0 }, new double[3] { 0, 1, 0 }, new double[3] { 0, 0, 1 } });
        internal static GeneralMatrix Zero => GeneralMatrix.Create(new double[3][] { new double[3], new double[3], new double[3] });

        /// <summary>
        /// The norm of RVec is the angle theta and RVec/theta is the unit axis k, which must be a
        /// 3x1 column so that k·kᵀ is 3x3. R = cos θ·I + (1−cos θ)·k·kᵀ + sin θ·K, where K is the
        /// cross-product matrix of k. Example: RVec (0,0,π/2) gives k=(0,0,1) and
        /// R=[[0,−1,0],[1,0,0],[0,0,1]], which maps x onto y.
        /// </summary>
        internal static GeneralMatrix GetRMatrix(GeneralMatrix RVec)
        {
            double theta = RVec.NormF();

            // A zero vector has no axis, so identity is returned before the division by theta.
            if (theta == 0)
                return I;

            GeneralMatrix rotation_vec_normed = RVec.Multiply(1 / theta);

            double[] rotation_vecdata = rotation_vec_normed.RowPackedCopy;

            double[][] generator = new double[3][]
                {
                new double[] {
                    0,-rotation_vecdata[2], rotation_vecdata[1]
                    },
                new double[] {
                    rotation_vecdata[2],0,-rotation_vecdata[0]
                    },
                new double[] {
                    -rotation_vecdata[1],rotation_vecdata[0],0
                    }
                };

            GeneralMatrix K = new GeneralMatrix(generator);
            GeneralMatrix R = I.Multiply(Math.Cos(theta)) + (rotation_vec_normed * rotation_vec_normed.Transpose()).Multiply(1 - Math.Cos(theta)) + K.Multiply(Math.Sin(theta));
            return R;
        }
    }
}
